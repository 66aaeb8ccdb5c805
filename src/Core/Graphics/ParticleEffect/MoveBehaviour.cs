/*
 * Supplies positions between two points for effects that travel to a target. LinearBehaviour
 * interpolates in a straight line, and BezierBehaviour bends the route through two control points.
 * The base class caches the endpoints, computes the path on first use and recomputes it only when
 * either endpoint changes. A caller that passes the same pair every frame therefore runs
 * CalculatePath once.
 */
using UnityEngine;

namespace Core.Graphics.ParticleEffect
{
    public class BaseMoveBehaviour
    {
        protected Vector3 startPoint;
        protected Vector3 endPoint;

        protected bool pathWasCalculated = false;
        
        protected virtual void CalculatePath()
        {
            pathWasCalculated = true;
        }

        /// <summary>
        /// The base returns a zero vector, and BezierBehaviour calls it only to refresh the cached
        /// path.
        /// </summary>
        public virtual Vector3 GetPosition(Vector3 startPoint, Vector3 endPoint, float amt)
        {
            if (startPoint != this.startPoint || endPoint != this.endPoint)
            {
                this.startPoint = startPoint;
                this.endPoint = endPoint;
                pathWasCalculated = false;
            }
           
            if (!pathWasCalculated) CalculatePath();
            
            return new Vector3();
        }
    }

    public class BezierBehaviour : BaseMoveBehaviour
    {
        public bool isRightSide { get; set; }        
        
        private Vector3 pointMiddle1;
        private Vector3 pointMiddle2;
        
        protected override void CalculatePath()
        {
            base.CalculatePath();

            Vector3 randomVector = Vector3.Normalize(endPoint - startPoint);

            // Example for the left side: start (0,1,0) and end (0,1,4) give direction (0,0,1) and
            // distance 4, so pointMiddle2 is (0,0.33,8) and pointMiddle1 is (2,1,4). The right
            // side gives pointMiddle2 (0,2,8) and pointMiddle1 (-2,1,4).
            pointMiddle2 = endPoint + randomVector * Vector3.Distance(startPoint, endPoint);
            pointMiddle2.y = startPoint.y * (isRightSide? 2f : 0.33f);

            if (isRightSide)
            {
                randomVector = -randomVector;
                randomVector.y = -randomVector.y;
            }
            
            pointMiddle1 = (endPoint + new Vector3(randomVector.z, -randomVector.y, randomVector.x) * Vector3.Distance(startPoint, endPoint) * .5f);
        }
        
        public override Vector3 GetPosition(Vector3 startPoint, Vector3 endPoint, float amt)
        {
            base.GetPosition(startPoint, endPoint, amt);
            
            return MathUtil.Bezier3D(startPoint, pointMiddle1, pointMiddle2, endPoint, amt);
        }
    }

    public class LinearBehaviour : BaseMoveBehaviour
    {
        public override Vector3 GetPosition(Vector3 startPoint, Vector3 endPoint, float amt)
        {
            // This does not call the base, so no path is cached.
            return Vector3.Lerp(startPoint, endPoint, amt);
        }
    }
}
