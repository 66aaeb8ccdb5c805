// Stands in for the server's fight engine: one fight between two sides (a player or the server's AI each), played
// turn by turn from the settings' abilities and effects against the two pets' stats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	/// <summary>
	/// One side of a fight: a player's pet (Player set), or a pet the server moves (Ai: a beast, an auto fight).
	/// </summary>
	public class Fighter
	{
		public Player Player;
		public bool Ai;
		/// <summary>
		/// The account id the client compares with userTurnId, byId and toId; a beast gets one of its own.
		/// </summary>
		public string Id, Name;
		public JsonObject Pet;
		public int MaxHealth, Health, MaxMana, Mana, MaxStamina, Stamina, Ferocity;
		public List<JsonNode> Abilities = new List<JsonNode>();
		/// <summary>
		/// Own turns each ability (by metaId) still waits after its use.
		/// </summary>
		public Dictionary<int, int> Cooldowns = new Dictionary<int, int>();
		public string Status = string.Empty;

		/// <summary>
		/// A side fighting with this pet (as Pet.Parse reads it: health the maximum, currentHealth the current one);
		/// its abilities are the pet's "abilities" ids found in the settings, or for an entry {"abilityMetaId"} (an owner's
		/// pet) the highest level of that ability that the pet's level allows and the owner has researched, else level 1.
		/// </summary>
		public static Fighter Of(GameServer server, JsonNode pet, string id, string name, Player owner = null)
		{
			var f = new Fighter { Id = id, Name = name, Pet = pet.DeepClone().AsObject() };
			f.MaxHealth = (int)Num(pet["health"]);
			f.Health = pet["currentHealth"] != null ? (int)Num(pet["currentHealth"]) : f.MaxHealth;
			f.MaxMana = f.Mana = (int)Num(pet["mana"]);
			f.MaxStamina = f.Stamina = (int)Num(pet["endurance"]);
			f.Ferocity = (int)Num(pet["ferocity"]);
			JsonArray settings = server.Settings.Data["abilities"].AsArray();
			foreach (JsonNode abilityId in pet["abilities"].AsArray())
			{
				JsonNode ability = abilityId is JsonObject entry
					? settings.Where(a => (int)a["metaId"] == (int)entry["abilityMetaId"] && ((int)a["level"] == 1 || owner != null
						&& (int)a["petLevel"] <= (int)Num(pet["level"]) && owner.Abilities.TryGetValue((int)a["id"], out DateTime done) && done <= DateTime.UtcNow))
						.OrderByDescending(a => (int)a["level"]).FirstOrDefault()
					: settings.FirstOrDefault(a => (int)a["id"] == (int)abilityId);
				if (ability != null)
				{
					f.Abilities.Add(ability);
				}
			}
			return f;
		}

		/// <summary>
		/// A JSON number, whichever way it was written or made.
		/// </summary>
		public static double Num(JsonNode n)
		{
			return n == null ? 0 : double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The mana its turn begins with: settings fight.manaRegenerationCoef of its maximum, at most
		/// maxManaRegeneration, at least 1.
		/// </summary>
		public int ManaRegen(JsonNode fight)
		{
			return Math.Max(1, (int)Math.Min(Num(fight["maxManaRegeneration"]), Math.Round(MaxMana * Num(fight["manaRegenerationCoef"]))));
		}

		public bool CanUse(JsonNode ability)
		{
			int waits;
			return (int)ability["mana"] <= Mana && (!Cooldowns.TryGetValue((int)ability["metaId"], out waits) || waits <= 0);
		}

		/// <summary>
		/// The pet as the fight shows it: its current values over the ones it came with.
		/// </summary>
		public JsonObject PetNow()
		{
			JsonObject pet = Pet.DeepClone().AsObject();
			pet["health"] = MaxHealth;
			pet["currentHealth"] = Health;
			pet["mana"] = Mana;
			pet["endurance"] = Stamina;
			pet["initialStats"] = new JsonObject { ["health"] = MaxHealth, ["mana"] = MaxMana, ["endurance"] = MaxStamina };
			return pet;
		}
	}

	/// <summary>
	/// An effect that stays on a pet for some rounds (an effect with "duration"): a block, a stun, a poison.
	/// </summary>
	public class Lingering
	{
		public int LocalId, RoundsLeft;
		public JsonNode Effect;
		public Fighter By, To;
		public int AbilityId;

		/// <summary>
		/// Effects with duration.applyAt work on the target at the start of its turn; the others only last (and
		/// count down at the start of the caster's turn).
		/// </summary>
		public bool AtStartOfTargetTurn { get { return Effect["duration"]?["applyAt"] != null; } }
	}

	/// <summary>
	/// A fight: Sides[0] moves first. Start pushes the first turn; each Move (an ability by metaId, or null to skip)
	/// pushes the next turn (AsyncFightData) to every side that a player's session watches, and an AI side answers at
	/// once. When a pet's health is gone (or a side gives up) the last turn carries the result that Finish gives
	/// each side, and Finished is called once for the fight's owner to apply it (rewards, fight log).
	/// </summary>
	public class Fight
	{
		public const int ABILITY_NAME_EFFECT = 100, SKIP_TURN_EFFECT = 101, MANA_REGENERATION_EFFECT = 102, COMPLETE_EFFECT = -4;

		public readonly GameServer Server;
		public readonly string Id = Guid.NewGuid().ToString("N");
		/// <summary>
		/// The fight log type the client reads as "fightType": "Beasts", "Arena", "Raid".
		/// </summary>
		public string Type;
		public readonly Fighter[] Sides;
		public int TurnNumber;
		public Fighter Current;
		public bool Ended;
		public string CompleteReason = string.Empty;
		public Fighter Winner;
		/// <summary>
		/// Called once at the end, before the last turn is pushed: applies the result and returns each side's part
		/// of the last turn ("reward", "rating", "jackpot"; the stars and the health left are added for every side).
		/// </summary>
		public Func<Fight, Fighter, JsonObject> Finish;
		public Random Random = new Random();

		private readonly List<Lingering> lingering = new List<Lingering>();
		private readonly Dictionary<Fighter, List<JsonObject>> pending = new Dictionary<Fighter, List<JsonObject>>();
		private int nextLocalId = 1;
		private bool finished;
		private readonly HashSet<Fighter> connected = new HashSet<Fighter>();

		public Fight(GameServer server, string type, Fighter first, Fighter second)
		{
			Server = server;
			Type = type;
			Sides = new[] { first, second };
			Current = first;
			pending[first] = new List<JsonObject>();
			pending[second] = new List<JsonObject>();
		}

		public Fighter Opponent(Fighter f)
		{
			return f == Sides[0] ? Sides[1] : Sides[0];
		}

		public Fighter Side(Player player)
		{
			return Sides.FirstOrDefault(f => f.Player == player && !f.Ai);
		}

		/// <summary>
		/// The first turn begins; a side sees it when it connects (PushState). When both sides are AI, the whole
		/// fight is played at once (LastTurn holds its result).
		/// </summary>
		public void Start()
		{
			BeginTurn();
			PlayAi();
		}

		/// <summary>
		/// The side whose turn it is uses the pet's ability of that metaId (null: skips its turn). False when it is
		/// not that side's turn or the ability can't be used now.
		/// </summary>
		public bool Move(Fighter f, int? abilityMetaId)
		{
			if (Ended || f != Current)
			{
				return false;
			}
			JsonNode ability = null;
			if (abilityMetaId != null)
			{
				ability = f.Abilities.FirstOrDefault(a => (int)a["metaId"] == abilityMetaId.Value);
				if (ability == null || !f.CanUse(ability))
				{
					return false;
				}
			}
			if (ability == null)
			{
				AddEffect(f, SettingsEffect(SKIP_TURN_EFFECT), 0, f, f, null, null);
			}
			else
			{
				Use(f, ability);
			}
			NextTurn();
			PlayAi();
			return true;
		}

		/// <summary>
		/// The side leaves the fight: the other one wins.
		/// </summary>
		public void GiveUp(Fighter f)
		{
			if (Ended)
			{
				return;
			}
			CompleteReason = "GiveUp";
			End(Opponent(f));
			Push(false);
		}

		/// <summary>
		/// A side connects to the fight (ConnectToFight): from now on it is pushed every turn, and it gets the
		/// current one at once, marked "reconnect" when it had connected before (a login while the fight went on).
		/// </summary>
		public void PushState(Fighter f)
		{
			bool again = !connected.Add(f);
			if (f.Player?.Session != null)
			{
				f.Player.Session.Push(Code.AsyncFightData, Turn(f, new List<JsonObject>(), again).ToJsonString());
			}
		}

		private void PlayAi()
		{
			while (!Ended && Current.Ai)
			{
				JsonNode ability = Current.Abilities.LastOrDefault(Current.CanUse);
				Move(Current, ability != null ? (int?)(int)ability["metaId"] : null);
			}
		}

		private void Use(Fighter f, JsonNode ability)
		{
			Fighter opponent = Opponent(f);
			f.Mana -= (int)ability["mana"];
			// Counted down at the start of each own turn: "cooldown" own turns pass before the next use.
			f.Cooldowns[(int)ability["metaId"]] = (int)ability["cooldown"] + 1;
			JsonObject name = SettingsEffect(ABILITY_NAME_EFFECT);
			AddEffect(f, name, (int)ability["id"], f, opponent, null, null);
			foreach (JsonNode effectId in ability["effects"].AsArray())
			{
				JsonObject effect = SettingsEffect((int)effectId);
				if (effect == null)
				{
					continue;
				}
				Fighter target = (string)effect["applyTo"] == "Self" ? f : opponent;
				JsonObject influence = null;
				Lingering stays = null;
				if (effect["duration"] != null)
				{
					stays = new Lingering { LocalId = nextLocalId++, RoundsLeft = (int)effect["duration"]["rounds"], Effect = effect, By = f, To = target, AbilityId = (int)ability["id"] };
					lingering.Add(stays);
				}
				else
				{
					influence = Apply(f, target, effect);
				}
				AddEffect(f, effect, (int)ability["id"], f, target, influence, stays);
			}
		}

		/// <summary>
		/// What an effect does at once, from its "value" attribute: damage grows with the attacker's ferocity over
		/// the target's stamina and is lowered by the target's blocks; heal, mana and stamina effects add or take
		/// their value within the pet's bounds. Returns the change as the client's influence.
		/// </summary>
		private JsonObject Apply(Fighter by, Fighter to, JsonNode effect)
		{
			double value = Fighter.Num(effect["attributes"]?["value"]);
			int health = 0, mana = 0, stamina = 0;
			switch ((string)effect["effectType"])
			{
				case "Damage":
					double damage = value * (1 + (by.Ferocity - to.Stamina) / 20.0);
					foreach (Lingering block in lingering.Where(l => l.To == to && (string)l.Effect["effectType"] == "Block"))
					{
						damage *= 1 - Fighter.Num(block.Effect["attributes"]["value"]) / 100.0;
					}
					health = -Math.Min(to.Health, Math.Max(1, (int)Math.Round(damage)));
					break;
				case "TurnBasedDamage":
					health = -Math.Min(to.Health, (int)value);
					break;
				case "Heal":
					health = Math.Min(to.MaxHealth - to.Health, (int)value);
					break;
				case "RestoreMana":
				case "ManaRegeneration":
					mana = Math.Min(to.MaxMana - to.Mana, (int)value);
					break;
				case "StaminaDamage":
					stamina = -Math.Min(to.Stamina, (int)value);
					break;
			}
			to.Health += health;
			to.Mana += mana;
			to.Stamina += stamina;
			return new JsonObject { ["health"] = health, ["mana"] = mana, ["stamina"] = stamina, ["initiative"] = 0, ["critical"] = false };
		}

		/// <summary>
		/// The turn passes to the other side; its turn begins (lingering effects, mana), and a stunned side skips it.
		/// </summary>
		private void NextTurn()
		{
			while (true)
			{
				TurnNumber++;
				Current = Opponent(Current);
				if (CheckDeath())
				{
					Push(false);
					return;
				}
				// A side about to be stunned sees the stun on its pet before its turn is skipped.
				if (lingering.Any(l => l.To == Current && l.AtStartOfTargetTurn && (string)l.Effect["effectType"] == "Stun"))
				{
					Push(false);
				}
				bool stunned = BeginTurn();
				if (CheckDeath())
				{
					Push(false);
					return;
				}
				if (!stunned)
				{
					break;
				}
				AddEffect(Current, SettingsEffect(SKIP_TURN_EFFECT), 0, Current, Current, null, null);
			}
			Push(false);
		}

		/// <summary>
		/// The start of Current's turn: its mana regenerates (settings fight.manaRegenerationCoef of its maximum, at
		/// most maxManaRegeneration, at least 1), the effects on it that work at the start of its turn work, and the
		/// effects counting down with its turns count down; an effect whose rounds are over goes. True when one of
		/// those stuns it.
		/// </summary>
		private bool BeginTurn()
		{
			Fighter f = Current;
			bool stunned = false;
			JsonNode fight = Server.Settings.Data["fight"];
			if (TurnNumber > 1 && f.Mana < f.MaxMana)
			{
				int regen = f.ManaRegen(fight);
				JsonObject effect = SettingsEffect(MANA_REGENERATION_EFFECT);
				effect["attributes"]["value"] = regen;
				AddEffect(f, effect, 0, f, f, Apply(f, f, effect), null);
			}
			foreach (int metaId in f.Cooldowns.Keys.ToList())
			{
				f.Cooldowns[metaId]--;
			}
			foreach (Lingering l in lingering.ToList())
			{
				if (l.AtStartOfTargetTurn ? l.To != f : l.By != f)
				{
					continue;
				}
				if (l.AtStartOfTargetTurn)
				{
					if ((string)l.Effect["effectType"] == "Stun")
					{
						stunned = true;
					}
					JsonObject influence = Apply(l.By, l.To, l.Effect);
					l.RoundsLeft--;
					AddEffect(l.By, l.Effect.DeepClone().AsObject(), l.AbilityId, l.By, l.To, influence, l);
				}
				else
				{
					l.RoundsLeft--;
				}
				if (l.RoundsLeft <= 0)
				{
					lingering.Remove(l);
					AddEffect(l.By, new JsonObject { ["id"] = COMPLETE_EFFECT, ["effectType"] = "NoEffect", ["attributes"] = new JsonObject(), ["affectedEffects"] = new JsonArray(l.LocalId) }, 0, l.By, l.To, null, null);
				}
			}
			return stunned;
		}

		private bool CheckDeath()
		{
			Fighter dead = Sides.FirstOrDefault(s => s.Health <= 0);
			if (dead == null)
			{
				return false;
			}
			CompleteReason = "Killed";
			End(Opponent(dead));
			return true;
		}

		private void End(Fighter winner)
		{
			Ended = true;
			Winner = winner;
			winner.Status = "Winner";
			Opponent(winner).Status = "Loser";
		}

		private JsonObject SettingsEffect(int id)
		{
			JsonNode effect = Server.Settings.Data["effects"][id.ToString()];
			if (effect == null)
			{
				return null;
			}
			JsonObject copy = effect.DeepClone().AsObject();
			copy["id"] = id;
			return copy;
		}

		/// <summary>
		/// The effect goes into the next turn that every side is shown, with whom it came from and went to and what
		/// it changed; a lingering effect carries the id the client keeps its icon under.
		/// </summary>
		private void AddEffect(Fighter owner, JsonObject effect, int abilityId, Fighter by, Fighter to, JsonObject influence, Lingering stays)
		{
			effect["abilityId"] = abilityId;
			effect["byId"] = by.Id;
			effect["toId"] = to.Id;
			effect["influence"] = influence ?? new JsonObject { ["health"] = 0, ["mana"] = 0, ["stamina"] = 0, ["initiative"] = 0, ["critical"] = false };
			effect["localId"] = stays != null ? stays.LocalId : 0;
			effect["roundsLeft"] = stays != null ? stays.RoundsLeft : 0;
			foreach (Fighter side in Sides)
			{
				pending[side].Add(effect.DeepClone().AsObject());
			}
		}

		/// <summary>
		/// A winner's stars by the health it has left (over three quarters 3, over half 2, else 1); a loser's 0.
		/// </summary>
		public int Stars(Fighter side)
		{
			double left = (double)side.Health / side.MaxHealth;
			return Winner != side ? 0 : left > 0.75 ? 3 : left > 0.5 ? 2 : 1;
		}

		/// <summary>
		/// Sends every side connected by a player's session the turn so far, as it sees it; at the end, first the
		/// result (Finish).
		/// </summary>
		private void Push(bool reconnect)
		{
			Dictionary<Fighter, JsonObject> results = new Dictionary<Fighter, JsonObject>();
			if (Ended && Finish != null && !finished)
			{
				finished = true;
				foreach (Fighter side in Sides)
				{
					results[side] = Finish(this, side);
				}
			}
			foreach (Fighter side in Sides)
			{
				JsonObject turn = Turn(side, pending[side], reconnect);
				pending[side] = new List<JsonObject>();
				JsonObject result;
				if (results.TryGetValue(side, out result) && result != null)
				{
					turn["victoryRank"] = Stars(side);
					turn["damagePercentage"] = (double)side.Health / side.MaxHealth;
					foreach (var entry in result.ToList())
					{
						turn[entry.Key] = entry.Value?.DeepClone();
					}
				}
				if (connected.Contains(side) && side.Player?.Session != null)
				{
					side.Player.Session.Push(Code.AsyncFightData, turn.ToJsonString());
				}
				LastTurn[side] = turn;
			}
		}

		/// <summary>
		/// The last turn each side was sent (the result, once the fight has ended).
		/// </summary>
		public readonly Dictionary<Fighter, JsonObject> LastTurn = new Dictionary<Fighter, JsonObject>();

		/// <summary>
		/// A turn as ServerResponceDeserializing.GetTurnFightDataFromServerResponce reads it, for this side: it is
		/// "player", the other "enemy"; its own ability's name effect is id -1 (the client only logs it).
		/// </summary>
		private JsonObject Turn(Fighter side, List<JsonObject> effects, bool reconnect)
		{
			var list = new JsonArray();
			foreach (JsonObject effect in effects)
			{
				if ((int)effect["id"] == ABILITY_NAME_EFFECT && (string)effect["byId"] == side.Id)
				{
					effect["id"] = -1;
				}
				list.Add(effect);
			}
			var applied = new JsonArray();
			foreach (Lingering l in lingering)
			{
				JsonObject effect = l.Effect.DeepClone().AsObject();
				effect["abilityId"] = l.AbilityId;
				effect["byId"] = l.By.Id;
				effect["toId"] = l.To.Id;
				effect["localId"] = l.LocalId;
				effect["roundsLeft"] = l.RoundsLeft;
				applied.Add(effect);
			}
			return new JsonObject
			{
				["turnNumber"] = TurnNumber, ["userTurnId"] = Ended ? string.Empty : Current.Id, ["reconnect"] = reconnect,
				["isTutorial"] = false, ["endOfFight"] = Ended, ["fightType"] = Type, ["completeReason"] = CompleteReason,
				["turnStartedAt"] = DateTime.UtcNow.ToFileTimeUtc(),
				["effects"] = list, ["appliedEffects"] = applied,
				["player"] = FighterJson(side), ["enemy"] = FighterJson(Opponent(side))
			};
		}

		private JsonObject FighterJson(Fighter f)
		{
			var abilities = new JsonArray();
			var active = new JsonArray();
			foreach (JsonNode ability in f.Abilities)
			{
				int waits;
				f.Cooldowns.TryGetValue((int)ability["metaId"], out waits);
				abilities.Add(new JsonObject { ["id"] = (int)ability["id"], ["cooldown"] = Math.Max(0, waits) });
				if (!Ended && f == Current && f.CanUse(ability))
				{
					active.Add((int)ability["metaId"]);
				}
			}
			return new JsonObject { ["status"] = f.Status, ["name"] = f.Name, ["pet"] = f.PetNow(), ["abilities"] = abilities, ["activeAbilities"] = active,
				["manaRegen"] = f.ManaRegen(Server.Settings.Data["fight"]) };
		}
	}
}
