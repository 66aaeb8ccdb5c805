/*
 * Flies a particle effect from its anchor to the target that LookAtEnemyPE picks, over
 * flyingToEnemyTime seconds. Play reruns the base playback and builds the path behaviour from the
 * MoveType setting on first use. It then starts a coroutine that moves the effect along that path
 * each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Graphics.ParticleEffect
{
    [Serializable]
    public class MoveToEnemyPE : LookAtEnemyPE
    {
        public MoveType type;

        private BaseMoveBehaviour moveBehaviour;
        
        public MoveToEnemyPE(){}
        
        public MoveToEnemyPE(ParticleEffects originValue) : base(originValue)
        {
            
        }
        
        public override void Play(MonoBehaviour mono)
        {
            if (effectParticle.isPlaying)
            {
                mono.StopCoroutine("MoveToEnemy");
            }

            base.Play(mono);
            
            // The behaviour is built once, so changing type after the first Play keeps the old
            // behaviour.
            if(moveBehaviour == null) InitializeMoveBehaviour();

            mono.StartCoroutine(MoveToEnemy());
            
            effectParticle.Play();
        }

        private void InitializeMoveBehaviour()
        {
            switch (type)
            {
                case MoveType.Linear:
                    moveBehaviour = new LinearBehaviour();
                    break;
                case MoveType.BezierLeft:
                case MoveType.BezierRight:
                    moveBehaviour = new BezierBehaviour();
                    ((BezierBehaviour)moveBehaviour).isRightSide = (type == MoveType.BezierRight);
                    break;
            }
        }

        IEnumerator MoveToEnemy()
        {
            if (parentTransform == null || enemyTransform == null)
                yield break;
            
            // The endpoints are sampled once, so the path stays fixed if either pet moves during
            // the flight. The final line snaps the effect to the target's current position.
            var playerPos = parentTransform.position;
            var enemyPos = enemyTransform.position;

            float timer = 0;
            
            while (timer < flyingToEnemyTime)
            {
                timer += Time.deltaTime;
                // With 0.3 s of flight and 0.1 s frames, amt steps through about 1/3, 2/3 and 1. A
                // zero or negative time skips the loop.
                effectTransform.position = moveBehaviour.GetPosition(playerPos, enemyPos, (timer / flyingToEnemyTime));
                yield return null;
            }

            effectTransform.position = enemyTransform.position;
        }
        
        public enum MoveType
        {
            Linear,
            BezierLeft,
            BezierRight
        }
    }
}
