/*
 * Abstract hook that fills a pooled child with one index's data.
 */
using UnityEngine;

public abstract class ScrollRectContentPopulator : MonoBehaviour
{
    public abstract void PopulateChild(GameObject child, int index);
}
