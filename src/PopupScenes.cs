// Stand-in for the content of the popup and section scenes, which are not written.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Stands in for the content of the popup and section scenes, which are not written: when a scene
/// named in SceneTransitionManager's table loads, it gets one root object holding a Canvas (set up
/// for the UI camera by CanvasSetup) and the Popup class named like the scene (or the one its
/// settings name in "m_Script", as a scene's object names its script), or a plain Popup when there
/// is no such class, with its serialized fields from Resources/Settings/&lt;scene&gt; when that file
/// exists; the objects those fields hold belong to the scene.
/// </summary>
public static class PopupScenes
{
    [Serializable]
    private class Table
    {
        public List<SceneTransitionManager.PopupName> m_popups = new List<SceneTransitionManager.PopupName>();
        public List<SceneTransitionManager.PopupName> m_sections = new List<SceneTransitionManager.PopupName>();
    }

    private static Table s_table = new Table();

    /// <summary>
    /// Reads the table from SceneTransitionManager's settings and fills its scenes as they load.
    /// </summary>
    public static void Register()
    {
        s_table = new Table();
        TextAsset settings = Resources.Load<TextAsset>("Settings/" + nameof(SceneTransitionManager));
        if (settings != null)
        {
            JsonUtility.FromJsonOverwrite(settings.text, s_table);
        }
        SceneManager.sceneLoaded -= Fill;
        SceneManager.sceneLoaded += Fill;
    }

    private static void Fill(Scene scene, LoadSceneMode mode)
    {
        Predicate<SceneTransitionManager.PopupName> named = row => row.Name == scene.name;
        if (!s_table.m_popups.Exists(named) && !s_table.m_sections.Exists(named))
        {
            return;
        }
        TextAsset settings = Resources.Load<TextAsset>("Settings/" + scene.name);
        string script = settings != null ? (string)System.Text.Json.Nodes.JsonNode.Parse(settings.text)["m_Script"] : null;
        Type type = typeof(Popup).Assembly.GetType(script ?? scene.name);
        if (type == null || !typeof(Popup).IsAssignableFrom(type))
        {
            type = typeof(Popup);
        }
        var root = new GameObject(scene.name);
        root.SetActive(false);
        SceneManager.MoveGameObjectToScene(root, scene);
        root.AddComponent<Canvas>();
        root.AddComponent<CanvasSetup>();
        Component popup = root.AddComponent(type);
        if (settings != null)
        {
            JsonUtility.FromJsonOverwrite(settings.text, popup);
            // The objects its fields hold are the scene's, and are unloaded with it.
            foreach (FieldInfo field in JsonUtility.SerializedFields(type))
            {
                object held = field.GetValue(popup);
                GameObject heldObject = held is Component component ? component.gameObject : held as GameObject;
                if (heldObject != null && heldObject.transform.parent == null)
                {
                    SceneManager.MoveGameObjectToScene(heldObject, scene);
                }
            }
        }
        root.SetActive(true);
    }
}
