/*
 * Builds a box from two corner offsets around the object and reports whether a position lies
 * outside it.
 */
using UnityEngine;

public class PlaySpace : MonoBehaviour
{
    [SerializeField]
    private Vector3 lowLimit = -Vector3.one;
    [SerializeField]
    private Vector3 highLimit = Vector3.one;

    private Bounds? bounds;

    private void OnValidate()
    {
        CalculateBounds();
    }

    private void Awake()
    {
        CalculateBounds();
    }

    public bool IsOutOfBounds(Vector3 position)
    {
        Debug.Assert(bounds != null);
        return !bounds.Value.Contains(position);
    }

    private void CalculateBounds()
    {
        var size = highLimit - lowLimit;
        // Only the centre is moved into world space. The size stays the raw difference, so low
        // (-1,-1,-1) and high (1,1,1) give a 2-unit box whatever the rotation or scale.
        var center = transform.TransformPoint(lowLimit + size * 0.5f);
        bounds = new Bounds(center, size);
    }

    private void OnDrawGizmosSelected()
    {
        if (bounds == null)
        {
            CalculateBounds();
        }

        Debug.Assert(bounds != null);
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(bounds.Value.center, bounds.Value.size);
    }
}
