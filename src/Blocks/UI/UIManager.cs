/*
 * Opens, closes and stacks UI views by name under the scene's root canvas, with all state held in
 * static fields. FindView returns a pooled view or instantiates one from UILoader.LoadResources,
 * calls OnCreate on it once and pools it. openView then activates it, calls OnOpen and plays a
 * UIFader fade-in when one is present. Views flagged pushStack are recorded on viewStack so Back
 * can return to the previous one. When any scene unloads, the pool, the stack and the cached
 * canvas are forgotten, so the next access looks them up again.
 */
using Blocks.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Blocks.UI
{
    /// <summary>
    /// UI管理者
    /// </summary>
    public static class UIManager
    {
        private static Canvas rootCanvas;

        /// <summary>
        /// Resolves lazily: first a GameObject named Canvas, else the first root canvas
        /// FindObjectsOfType returns. The Unity null test also re-resolves after the cached canvas
        /// is destroyed; if no canvas exists the result is null.
        /// </summary>
        private static Canvas canvas
        {
            get
            {
                if(rootCanvas == null)
                {
                    GameObject root = GameObject.Find("Canvas");
                    if (root != null)
                    {
                        rootCanvas = root.GetComponent<Canvas>();
                    }

                    if (rootCanvas == null)
                    {
                        Canvas[] cans = GameObject.FindObjectsOfType<Canvas>();

                        for (int i = 0; i < cans.Length; i++)
                        {
                            if (cans[i].isRootCanvas)
                            {
                                rootCanvas = cans[i];
                                break;
                            }
                        }
                    }
                }

                return rootCanvas;
            }
        }

        private static Dictionary<string, UIBaseView> viewPool = new Dictionary<string, UIBaseView>();

        private static Stack<UIBaseView> viewStack = new Stack<UIBaseView>();

        static UIManager()
        {
            // The static constructor runs once, on first use of UIManager, so the handler is
            // subscribed a single time.
            SceneManager.sceneUnloaded += OnSceneUnLoaded;
        }

        /// <summary>
        /// CleanUp only drops references; the views themselves are not destroyed here.
        /// </summary>
        static void OnSceneUnLoaded(Scene scene)
        {
            CleanUp();
            rootCanvas = null;
        }
        
        internal static void CleanUp()
        {
            viewPool.Clear();
            viewStack.Clear();
        }

        /// <summary>
        /// 打开界面
        /// </summary>
        public static UIBaseView OpenView(string viewName)
        {
            UIBaseView view = FindView(viewName);
            if(view == null)
            {
                return null;
            }
            // Only views flagged pushStack take part in Back; a view already on top is not pushed
            // again.
            if(view.pushStack && (viewStack.Count == 0 || viewStack.Peek() != view))
            {
                // Opening A, B, then A again leaves A, B, A on the stack, since only an identical
                // top entry is skipped.
                viewStack.Push(view);
            }
            openView(view);
            return view;
        }

        /// <summary>
        /// 打开界面
        /// </summary>
        public static T OpenView<T>() where T : UIBaseView
        {
            // The view name is the type's last dotted segment: Game.UI.LoginView becomes
            // LoginView, while a nested type keeps its Outer+Inner form.
            var typeNames = typeof(T).ToString().Split('.');
            string viewName = typeNames[typeNames.Length-1];

            UIBaseView view = FindView(viewName);

            if(view == null)
            {
                return default(T);
            }

            // When the view exists but has no T component, default is returned and nothing is
            // pushed or opened.
            T ui = view.GetComponent<T>();
            if(ui == null)
            {
                return default(T);
            }

            if(view.pushStack && (viewStack.Count == 0 || viewStack.Peek() != view))
            {
                viewStack.Push(view);
            }

            openView(view);
            return ui;
        }

        /// <summary>
        /// 查找界面，找不到则创建
        /// </summary>
        private static UIBaseView FindView(string viewName)
        {
            UIBaseView view = null;
            if(viewPool.ContainsKey(viewName))
            {
                view = viewPool[viewName];
                if(view!=null)
                {
                    return view;
                }
                else
                {
                    // A destroyed view is dropped so it is re-created below and the Add cannot hit
                    // an existing key.
                    viewPool.Remove(viewName);
                }
            }

            GameObject prefab = UILoader.LoadResources(viewName);

            if(prefab == null)
            {
                Debug.LogWarning("Not find view named:"+viewName);
                return null;
            }

            GameObject viewObj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            viewObj.name = viewName;
            // Needs a root canvas; if none is found, canvas is null and this line throws.
            viewObj.transform.SetParent(canvas.transform);
            viewObj.transform.localScale = Vector3.one;
            viewObj.transform.localPosition = Vector3.zero;
            viewObj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero; 
            viewObj.gameObject.SetActive(false);
            // The prefab root must have a UIBaseView component for the OnCreate call below.
            view = viewObj.GetComponent<UIBaseView>();
            view.OnCreate();
            viewPool.Add(viewName, view);
            return view;
        }

        private static void openView(UIBaseView view)
        {
            view.gameObject.SetActive(true);
            view.OnOpen();
            UIFader ani = view.GetComponent<UIFader>();
            if(ani == null)
            {
                return;
            }
            ani.In();
        }

        /// <summary>
        /// 更新界面
        /// </summary>
        public static void UpdateView(string viewName)
        {
            UIBaseView view = null;
            if(viewPool.TryGetValue(viewName, out view))
            {
                // Only an active, enabled view is refreshed; unknown or hidden views are skipped
                // silently.
                if(view.isActiveAndEnabled)
                {
                    view.UpdateView();
                }
            }
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        public static void CloseView(string viewName)
        {
            UIBaseView view = null;
            if(viewPool.TryGetValue(viewName, out view))
            {
                closeView(view);
            }
            else
            {
                Debug.LogWarning("Not found view named"+viewName);
            }
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        public static void CloseView(UIBaseView view)
        {
            closeView(view);
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        private static void closeView(UIBaseView view)
        {
            // OnClose runs at once, but with a UIFader the object stays active until the fade-out
            // callback deactivates it. Closing never changes viewStack.
            view.OnClose();
            UIFader ani = view.GetComponent<UIFader>();
            if(ani!=null)
            {
                ani.Out(()=>
                {
                    view.gameObject.SetActive(false);
                });
            }
            else
            {
                view.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 弹出关闭，打开入栈外的界面
        /// </summary>
        public static UIBaseView Back()
        {
            // Needs at least two views on the stack, or Pop or Peek throws
            // InvalidOperationException. The previous view is only reactivated: OnOpen and the
            // fade-in are not run, and it stays on the stack.
            closeView(viewStack.Pop());
            UIBaseView view = viewStack.Peek();
            view.gameObject.SetActive(true);
            return view;
        }
    }
}
