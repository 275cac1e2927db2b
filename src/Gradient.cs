/*
 * UI mesh effect that colours each vertex by its height, blending from bottomColor at the lowest
 * vertex to topColor at the highest. ModifyMesh reads the vertex stream, recolours it and rebuilds
 * the mesh from it as a triangle stream.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    [SerializeField]
    private Color32 topColor = Color.white;
    [SerializeField]
    private Color32 bottomColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        var vertexList = new List<UIVertex>();
        vh.GetUIVertexStream(vertexList);

        ModifyVertices(vertexList);

        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);
    }

    public void ModifyVertices(List<UIVertex> vertexList)
    {
        var count = vertexList.Count;
        if (count == 0)
        {
            return;
        }

        var bottomY = vertexList[0].position.y;
        var topY = vertexList[0].position.y;

        // A single pass finds the lowest and highest y. It starts from the first vertex, so a
        // one-vertex list gives equal bounds.
        for (var i = 1; i < count; i++)
        {
            var y = vertexList[i].position.y;
            if (y > topY)
            {
                topY = y;
            }
            else if (y < bottomY)
            {
                bottomY = y;
            }
        }

        // Equal bounds would divide by zero; every vertex then takes bottomColor.
        var uiElementHeight = topY > bottomY ? topY - bottomY : 1f;

        for (var i = 0; i < count; i++)
        {
                var uiVertex = vertexList[i];
                // Each vertex gets the fraction of the height it sits at. With the bottom at 0 and
                // the top at 100, a vertex at 25 gets a colour one quarter of the way from
                // bottomColor to topColor.
                uiVertex.color = Color32.Lerp(bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
                vertexList[i] = uiVertex;
        }
    }
}
