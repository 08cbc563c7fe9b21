/*
 * Drapes a mesh onto the ground under it. One frame after StartPutLogoOnRelief, each vertex goes
 * to world space and is set 10 units above the first Default-layer hit of a downward ray up to
 * 1000 units long. It then returns to local space, and normals and bounds are rebuilt.
 */
using System.Collections;
using UnityEngine;

public class LogoConform : MonoBehaviour
{
    public void StartPutLogoOnRelief()
    {
        StartCoroutine(PutLogoOnRelief());
    }

    private IEnumerator PutLogoOnRelief()
    {
        yield return null;

        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 worldPos = transform.TransformPoint(vertices[i]);

            worldPos = AdjustHeightToTerrain(worldPos, 10f);

            vertices[i] = transform.InverseTransformPoint(worldPos);
        }

        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    private Vector3 AdjustHeightToTerrain(Vector3 worldPosition, float elevationOffset)
    {
        Vector3 rayStart = worldPosition;
        Vector3 rayDirection = Vector3.down;
        float rayDistance = 1000f;

        int layerMask = LayerMask.GetMask("Default");

        // Without a hit in range the vertex keeps its position.
        if (Physics.Raycast(rayStart, rayDirection, out RaycastHit hit, rayDistance, layerMask))
        {
            worldPosition.y = hit.point.y + elevationOffset;
        }
        return worldPosition;
    }
}
