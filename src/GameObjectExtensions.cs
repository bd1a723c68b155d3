using UnityEngine;

/// <summary>
/// Shows and hides objects by their active state, and finds or adds their components.
/// </summary>
public static class GameObjectExtensions
{
    public static void Show(this GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    public static void Hide(this GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    public static void SetVisible(this GameObject gameObject, bool visible)
    {
        gameObject.SetActive(visible);
    }

    public static void Show(this Component component)
    {
        component.gameObject.SetActive(true);
    }

    public static void Hide(this Component component)
    {
        component.gameObject.SetActive(false);
    }

    public static void SetVisible(this Component component, bool visible)
    {
        component.gameObject.SetActive(visible);
    }

    /// <summary>
    /// The object's component of type T, added when it has none.
    /// </summary>
    public static T RequireComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component != null ? component : gameObject.AddComponent<T>();
    }
}
