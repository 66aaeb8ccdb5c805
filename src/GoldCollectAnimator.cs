/*
 * Flies a burst of coin meshes from a start point along a curve through the screen centre to the
 * HUD coin icon. Start fills a fixed pool of hidden coins, and Init must set the start point
 * before Play. Play runs two coroutines side by side: one activates pooled coins one by one, the
 * other moves active coins each frame and hides them on arrival. They share the pool and the timer
 * list by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoldCollectAnimator : MonoBehaviour
{
    [SerializeField]
    GameObject coinMesh;
    [SerializeField]
    int coinsCount;
    [SerializeField]
    float delayToNextCoin;
    [SerializeField]
    float speed = 1.0f;

    List<GameObject> pool;
    List<float> poolTimer;
    Transform startPoint;

    
    public void Init(Transform startPoint)
    {
        this.startPoint = startPoint;
    }

    void Start()
    {
        pool = new List<GameObject>();
        poolTimer = new List<float>();
        for (int i = 0; i < coinsCount; i++)
        {
            GameObject mesh = GameObject.Instantiate(coinMesh);
            mesh.SetActive(false);
            pool.Add(mesh);
            poolTimer.Add(0);
          
           
            mesh.transform.parent = transform; 

        }

    }

    public void Play(int count)
    {
        StartCoroutine(StartAnimation(count));
        StartCoroutine(UpdateAnimation());
    }

    IEnumerator StartAnimation(int count)
    {
        // Count is capped at the pool size, and a coin that is still flying uses up its index
        // without relaunching.
        for (int i = 0; i < count && i < pool.Count; i++)
        {
            if (!pool[i].activeSelf)
            {
                pool[i].SetActive(true);
                pool[i].transform.position = startPoint.position;
                poolTimer[i] = 0f;
                yield return new WaitForSeconds(delayToNextCoin);
            }
        }

    }

    IEnumerator UpdateAnimation()
    {
        bool animationEnded = true;
        do
        {
            HUDPanel mainPanel = ScreenController.Instance.GetPanel<HUDPanel>();
            Vector2 coinUIPosition = mainPanel.GetScreenPositionCoinIcon();
            // The end point is recomputed every frame at depth 30, so coins follow the icon if the
            // camera or HUD moves.
            Vector3 endPoint = MainCameraController.Instance.cameraController.ScreenToWorldPoint(new Vector3(coinUIPosition.x, coinUIPosition.y, 30));
            Vector3 centerScreenPoint = MainCameraController.Instance.cameraController.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 30f));
            // The loop ends on the first frame that finds no active coin.
            animationEnded = true;
            for (int i = 0; i < coinsCount; i++)
            {

                if (pool[i].activeSelf)
                {
                    animationEnded = false;
                    // The timer is the curve parameter from 0 to 1, so with speed 1 a flight takes
                    // about one second.
                    Vector3 nextPosition = MathUtil.Bezier3D(startPoint.position,centerScreenPoint, endPoint, poolTimer[i]);
                    if (poolTimer[i] >= 1 && pool[i].activeSelf)
                    {
                        pool[i].SetActive(false);
                        mainPanel.StartAnimatoinCoinIcon();
                        poolTimer[i] = 0f;
                    }
                    else
                    {
                        pool[i].transform.position = nextPosition;
                    }
                    poolTimer[i] += Time.deltaTime * speed;
                }
            }
            yield return null;
        } while (!animationEnded);
    }
}
