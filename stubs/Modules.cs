// A plain stand-in for the Unity engine's scene loading, UI button and TextMeshPro label.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host registers a builder for each scene, in build order.
        public static readonly List<Action> scenesInBuild = new();

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Clear();
            scenesInBuild[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour { public Action onClick; }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour { public string text; }
}
