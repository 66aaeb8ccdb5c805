// Stands in for the server's shop and payment services: gold, diamond and shield packs paid in game currency, and
// PED packs paid with real money (a store receipt, or a web payment that the payment provider reports paid).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	/// <summary>
	/// A web payment for a money pack, started by InitPedsPurchase. Paid is set only by the payment
	/// provider, which is not part of the stand-in, so every payment stays unpaid here.
	/// </summary>
	public class Payment
	{
		public string Id;
		public int PackId;
		public bool Paid, Credited;
	}

	public static class ShopHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.BuyGold] = BuyGold;
			server.Handlers[Code.BuyDiamonds] = BuyDiamonds;
			server.Handlers[Code.BuyShield] = BuyShield;
			server.Handlers[Code.InitPedsPurchase] = InitPedsPurchase;
			server.Handlers[Code.BuyPEDs] = BuyPEDs;
			server.Handlers[Code.BuyPedsGooglePlay] = BuyPedsGooglePlay;
			server.Handlers[Code.GetPurchaseHistory] = GetPurchaseHistory;
		}

		private static JsonNode Find(GameServer server, string list, string key, int id)
		{
			foreach (JsonNode item in server.Settings.Data[list].AsArray())
			{
				if (item[key] != null && (int)item[key] == id)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// The gold a gold pack adds: its share (vaultRefill, in percent) of what the vault holds.
		/// </summary>
		public static int PackGold(GameServer server, Player player, JsonNode pack)
		{
			return player.MaxGold(server) * (int)pack["vaultRefill"] / 100;
		}

		/// <summary>
		/// Diamonds for gold, as the client's Cash.PriceForVaultGold computes them: ceil((gold * coefK) ^ coefC),
		/// with the settings' goldPackCoefficients.
		/// </summary>
		public static int GoldPrice(GameServer server, int gold)
		{
			JsonNode coefficients = JsonNode.Parse((string)server.Settings.Data["goldPackCoefficients"]);
			float k = (float)coefficients["coefK"], c = (float)coefficients["coefC"];
			return (int)MathF.Ceiling(MathF.Pow(gold * k, c));
		}

		/// <summary>
		/// {"packId"}: the settings' gold pack, paid in diamonds; the vault holds no more than its capacity.
		/// </summary>
		private static Reply BuyGold(Session s, JsonNode body)
		{
			JsonNode pack = Find(s.Server, "goldPacks", "id", (int)body["packId"]);
			if (pack == null)
			{
				return Reply.Fail(Errors.ServerFail, "no gold pack " + body["packId"]);
			}
			int gold = PackGold(s.Server, s.Player, pack);
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = GoldPrice(s.Server, gold) }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			s.Player.Coins = Math.Min(s.Player.Coins + gold, s.Player.MaxGold(s.Server));
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"packId"}: the settings' diamond pack: its price for its value in diamonds.
		/// </summary>
		private static Reply BuyDiamonds(Session s, JsonNode body)
		{
			JsonNode pack = Find(s.Server, "diamondPacks", "id", (int)body["packId"]);
			if (pack == null)
			{
				return Reply.Fail(Errors.ServerFail, "no diamond pack " + body["packId"]);
			}
			if (!s.Player.Pay(pack["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough peds");
			}
			s.Player.Diamonds += (int)pack["value"];
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"shieldId"}: the settings' shield keeps raiders away for its duration in hours, added to a shield
		/// still running; the same shield can be bought again only after its cooldown in hours.
		/// </summary>
		private static Reply BuyShield(Session s, JsonNode body)
		{
			int id = (int)body["shieldId"];
			JsonNode shield = Find(s.Server, "shields", "id", id);
			if (shield == null)
			{
				return Reply.Fail(Errors.ServerFail, "no shield " + id);
			}
			DateTime now = DateTime.UtcNow;
			DateTime until;
			if (s.Player.ShieldCooldowns.TryGetValue(id, out until) && until > now)
			{
				return Reply.Fail(Errors.ServerFail, "this shield can be bought again in " + (int)Math.Ceiling((until - now).TotalHours) + " h");
			}
			if (!s.Player.Pay(shield["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			s.Player.ShieldEndsAt = (s.Player.ShieldEndsAt > now ? s.Player.ShieldEndsAt : now).AddHours((int)shield["duration"]);
			s.Player.ShieldCooldowns[id] = now.AddHours((int)shield["cooldown"]);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"packId"}: starts a web payment for a money pack; {"paymentId"}.
		/// </summary>
		private static Reply InitPedsPurchase(Session s, JsonNode body)
		{
			int packId = (int)body["packId"];
			if (Find(s.Server, "moneyPacks", "id", packId) == null)
			{
				return Reply.Fail(Errors.ServerFail, "no money pack " + packId);
			}
			var payment = new Payment { Id = Guid.NewGuid().ToString("N"), PackId = packId };
			s.Player.Payments.Add(payment);
			return Reply.Ok(new JsonObject { ["paymentId"] = payment.Id });
		}

		/// <summary>
		/// {"packId"}: credits a web payment for that pack that the payment provider reported paid, once.
		/// </summary>
		private static Reply BuyPEDs(Session s, JsonNode body)
		{
			int packId = (int)body["packId"];
			foreach (Payment payment in s.Player.Payments)
			{
				if (payment.PackId == packId && payment.Paid && !payment.Credited)
				{
					payment.Credited = true;
					Credit(s, Find(s.Server, "moneyPacks", "id", packId), "Web");
					return Reply.Ok(s.Player.Account(s.Server));
				}
			}
			return Reply.Fail(Errors.ServerFail, "no payment received for pack " + packId);
		}

		/// <summary>
		/// {"packageName", "productId", "token"}: a Google Play receipt for a money pack (productId its
		/// playMarketItemId). A token the server has not seen before credits the pack once; a token seen before
		/// credits nothing.
		/// </summary>
		private static Reply BuyPedsGooglePlay(Session s, JsonNode body)
		{
			string packageName = (string)body["packageName"], productId = (string)body["productId"], token = (string)body["token"];
			JsonNode pack = null;
			foreach (JsonNode item in s.Server.Settings.Data["moneyPacks"].AsArray())
			{
				if ((string)item["playMarketItemId"] == productId)
				{
					pack = item;
				}
			}
			if (pack == null || string.IsNullOrEmpty(packageName) || string.IsNullOrEmpty(token))
			{
				return Reply.Fail(Errors.ServerFail, "invalid receipt");
			}
			if (!s.Server.Receipts.Add(token))
			{
				return Reply.Fail(Errors.ServerFail, "this receipt has been used");
			}
			Credit(s, pack, "GooglePlay");
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// Adds a money pack's value to the balance, records the purchase in the history and pushes the
		/// balance update (a BalanceUpdate chat message whose body is the added cash).
		/// </summary>
		private static void Credit(Session s, JsonNode pack, string paymentSystem)
		{
			JsonNode value = pack["value"];
			int coins = value["coins"] != null ? (int)value["coins"] : 0;
			int diamonds = value["diamonds"] != null ? (int)value["diamonds"] : 0;
			int peds = value["peds"] != null ? (int)value["peds"] : 0;
			s.Player.Coins += coins;
			s.Player.Diamonds += diamonds;
			s.Player.Peds += peds;
			var received = new List<string>();
			if (coins > 0) received.Add(coins + " coins");
			if (diamonds > 0) received.Add(diamonds + " diamonds");
			if (peds > 0) received.Add(peds + " peds");
			s.Player.Purchases.Add(new JsonObject
			{
				["accountId"] = s.Player.Id, ["playerName"] = s.Player.Name, ["paymentSystem"] = paymentSystem,
				["productId"] = ((int)pack["id"]).ToString(), ["receivedResource"] = string.Join(", ", received),
				["amount"] = ((int)pack["priceInCents"] / 100m).ToString(System.Globalization.CultureInfo.InvariantCulture) + "$",
				["date"] = DateTime.UtcNow.ToString("o")
			});
			var message = new JsonObject
			{
				["type"] = "BalanceUpdate", ["from"] = new JsonObject { ["id"] = paymentSystem, ["name"] = paymentSystem },
				["body"] = value.ToJsonString()
			};
			s.Push(Code.AsyncChatMessage, message.ToJsonString());
		}

		/// <summary>
		/// {"limit", "offset", "reverseOrder"}: the player's purchases with real money, oldest first (newest
		/// first when reverseOrder is set).
		/// </summary>
		private static Reply GetPurchaseHistory(Session s, JsonNode body)
		{
			var purchases = new List<JsonObject>(s.Player.Purchases);
			if (body["reverseOrder"] != null && (bool)body["reverseOrder"])
			{
				purchases.Reverse();
			}
			int offset = body["offset"] != null ? (int)body["offset"] : 0;
			int limit = body["limit"] != null ? (int)body["limit"] : purchases.Count;
			var list = new JsonArray();
			for (int i = offset; i < purchases.Count && i < offset + limit; i++)
			{
				list.Add(purchases[i].DeepClone());
			}
			return Reply.Ok(list);
		}
	}
}
