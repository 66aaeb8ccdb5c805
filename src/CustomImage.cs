/*
 * Rebuilds the base Image mesh so each vertex also carries a uv1 coordinate scaled against the
 * tracked minimum and maximum positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomImage : Image
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);

        List<UIVertex> vetexList = new List<UIVertex>();
        vh.GetUIVertexStream(vetexList);
        Vector3 vMin = vetexList[0].position;
        Vector3 vMax = vMin;

        // The helper is cleared because the whole list is re-added as triangles at the end.
        vh.Clear();

        for (int i = 1; i < vetexList.Count; i++)
        {
            if (vMin.x > vetexList[i].position.x)
                vMin.x = vetexList[i].position.x;

            else if (vMin.y > vetexList[i].position.y)
                vMin.y = vetexList[i].position.y;

            else if (vMax.x < vetexList[i].position.x)
                vMax.x = vetexList[i].position.x;

            else if (vMax.y < vetexList[i].position.y)
                vMax.y = vetexList[i].position.y;
        }

        for (int i = 0; i < vetexList.Count; i++)
        {
            vetexList[i] = new UIVertex
            {
                color = vetexList[i].color,
                uv0 = vetexList[i].uv0,
                uv1 = new Vector2((vetexList[i].position.x - vMin.x) / (vMax.x - vMin.x), ((vetexList[i].position.y - vMin.y) / (vMax.y - vMin.y))),
                normal = vetexList[i].normal,
                position = vetexList[i].position,
                tangent = vetexList[i].tangent
            };
        }

        // Re-adds the list in the same triangle-list layout GetUIVertexStream returned.
        vh.AddUIVertexTriangleStream(vetexList);
    }
}
