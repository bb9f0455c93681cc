/*
 * Builds a folder chooser entirely from code. ShowFileBrowser creates a screen-space overlay
 * canvas with a title, a path line, a folder list and the Choose and Cancel buttons, stacked by
 * vertical layout groups. It also creates one Browser record that every button closure shares.
 * Moving to another folder is just another ShowDirectory call, which rebuilds the list and updates
 * current. Choose destroys the root and then passes current to the callback; Cancel only destroys
 * the root, so the callback does not run.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui
{
    /// <summary>
    /// A folder chooser over the other canvases: the folders of the current folder are buttons that open them,
    /// ".." opens the parent, "Choose" hands the current folder to the listener and closes, "Cancel" closes.
    /// </summary>
    public static class FileBrowser
    {
        public enum FileListType
        {
            DirectoriesOnly
        }

        /// <summary>
        /// Shared by all closures of one chooser, so ShowDirectory and Choose read and write the
        /// same current folder and list.
        /// </summary>
        private class Browser
        {
            public GameObject root;
            public Text pathText;
            public Transform list;
            /// <summary>
            /// Set on each ShowDirectory call; Choose returns it as is, even when that folder does
            /// not exist.
            /// </summary>
            public DirectoryInfo current;
        }

        public static void ShowFileBrowser(string title, DirectoryInfo startDir, FileListType type, Action<DirectoryInfo> directorySelected)
        {
            Browser browser = new Browser();
            browser.root = new GameObject("FileBrowser", typeof(RectTransform));
            Canvas canvas = browser.root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws the chooser above overlay canvases that have a lower
            // order.
            canvas.sortingOrder = 1000;
            browser.root.AddComponent<GraphicRaycaster>();
            // In overlay mode the canvas RectTransform spans the screen, so this Image covers it
            // as a background.
            browser.root.AddComponent<Image>();
            browser.root.AddComponent<VerticalLayoutGroup>();

            AddText(browser.root.transform, "Title", title);
            browser.pathText = AddText(browser.root.transform, "Path", null);
            GameObject list = new GameObject("Folders", typeof(RectTransform));
            list.transform.SetParent(browser.root.transform, false);
            list.AddComponent<VerticalLayoutGroup>();
            browser.list = list.transform;

            AddButton(browser.root.transform, "Choose", () =>
            {
                // Destroy runs first, so the chooser still closes if the callback throws; the
                // callback gets only the DirectoryInfo.
                UnityEngine.Object.Destroy(browser.root);
                directorySelected(browser.current);
            });
            AddButton(browser.root.transform, "Cancel", () => UnityEngine.Object.Destroy(browser.root));

            ShowDirectory(browser, startDir);
        }

        private static void ShowDirectory(Browser browser, DirectoryInfo dir)
        {
            browser.current = dir;
            browser.pathText.text = dir.FullName;
            // The old buttons are cleared from the last child down so the indices stay valid;
            // Destroy is deferred, so the new buttons are appended after them within this frame.
            for (int i = browser.list.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(browser.list.GetChild(i).gameObject);
            }

            // A root folder has no Parent and so gets no ".." button.
            if (dir.Parent != null)
            {
                DirectoryInfo parent = dir.Parent;
                AddButton(browser.list, "..", () => ShowDirectory(browser, parent));
            }
            // A folder that is missing shows only ".." (if any), because GetDirectories is not
            // called for it.
            if (dir.Exists)
            {
                DirectoryInfo[] subDirs = dir.GetDirectories();
                // Case-insensitive ordinal order, e.g. "alpha", "Beta", "gamma", where plain
                // ordinal order would put "Beta" first.
                Array.Sort(subDirs, (a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                foreach (DirectoryInfo subDir in subDirs)
                {
                    // Each button lambda captures its own folder.
                    DirectoryInfo target = subDir;
                    AddButton(browser.list, subDir.Name, () => ShowDirectory(browser, target));
                }
            }
        }

        private static Text AddText(Transform parent, string name, string text)
        {
            GameObject textObject = new GameObject(name, typeof(RectTransform));
            textObject.transform.SetParent(parent, false);
            Text textComponent = textObject.AddComponent<Text>();
            textComponent.text = text;
            return textComponent;
        }

        /// <summary>
        /// No size is set here; the parent's VerticalLayoutGroup places the button, and the Image
        /// serves as its graphic.
        /// </summary>
        private static void AddButton(Transform parent, string label, UnityEngine.Events.UnityAction onClick)
        {
            GameObject buttonObject = new GameObject("Button " + label, typeof(RectTransform));
            buttonObject.transform.SetParent(parent, false);
            buttonObject.AddComponent<Image>();
            AddText(buttonObject.transform, "Text", label);
            buttonObject.AddComponent<Button>().onClick.AddListener(onClick);
        }
    }
}
