/*
 * Points a particle effect from its anchor toward a target anchor and can stretch parts of it to
 * span the gap. Init runs the base setup first, which fixes the effect's parent. It then records
 * the original scales and picks the target. Play reruns the base playback, turns the effect to
 * face that target and, with ScaleType.ToEnemy, rescales again so the stretch matches the current
 * distance. Init must run before Play, because the scale list and the target are only set there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Graphics.ParticleEffect
{
	[System.Serializable]
	public class LookAtEnemyPE : ParticleEffects
	{
		public enum ScaleType
		{
			None,
			ToEnemy
		}

		/// <summary>
		/// Look at effect target position
		/// </summary>
		public CastPosition enemyPosition = CastPosition.None;

		public ScaleType scaleType;

		public List<ParticleSystem> stratchedParticles;

		public List<Transform> scaleTransform;

		public List<Vector3> scaleTransformMask;

		protected Transform enemyTransform;

		public float flyingToEnemyTime = 0.3f;

		private List<Vector3> originScales;

		public LookAtEnemyPE()
		{
			
		}

		public LookAtEnemyPE(ParticleEffects origin) : base(origin)
		{
			
		}

		public override void Play (MonoBehaviour mono)
		{
			base.Play (mono);
			effectTransform.LookAt (enemyTransform);

			if(scaleType == ScaleType.ToEnemy)
				ScaleToEnemy();
		}

		public override void Init (BasePet playersPet)
		{
			base.Init (playersPet);

			// The original scales are kept so that each rescale starts from them instead of
			// building on an earlier stretch.
			originScales = new List<Vector3>();
			for(int i =0; i < scaleTransform.Count; i++) { originScales.Add(scaleTransform[i].localScale); }

			// An effect placed on the player targets the opposing pet's anchor, and any other
			// placement targets the player's own pet. Head is the fallback point.
			if(enemyPosition != CastPosition.None)
				enemyTransform = stayOn == EffectType.Player ? playersPet.enemy.GetCustobjectPosition(enemyPosition) : playersPet.GetCustobjectPosition(enemyPosition);
			else
				enemyTransform = stayOn == EffectType.Player ? playersPet.enemy.GetCustobjectPosition(CastPosition.Head) : playersPet.GetCustobjectPosition(CastPosition.Head);

			if(scaleType == ScaleType.ToEnemy)
				ScaleToEnemy();
		}

		void ScaleToEnemy()
		{
			// The distance is measured from the effect's anchor, not from its current position.
			// Example: mask (0,0,1), distance 5 and original scale (1,1,1) give (1,1,5), because a
			// zero mask component keeps the original value. scaleTransformMask needs an entry for
			// each scaleTransform.
			var distance = Vector3.Distance(parentTransform.position, enemyTransform.position);

			for(int i =0; i < scaleTransform.Count; i++)
			{
				var scale = originScales[i];
				var toMask = scaleTransformMask[i] * distance;

				if(toMask.x != 0)
					scale.x = toMask.x;
				if(toMask.y != 0)
					scale.y = toMask.y;
				if(toMask.z != 0)
					scale.z = toMask.z;
				
				scaleTransform[i].localScale = scale;
			}

			for(int i = 0; i < stratchedParticles.Count; i++)
			{
				// With distance 6 and startSize 2, lengthScale becomes 3, so the stretched
				// particles cover the gap.
				stratchedParticles[i].GetComponent<ParticleSystemRenderer>().lengthScale = distance / stratchedParticles[i].startSize;
			}
		}
	}
}
