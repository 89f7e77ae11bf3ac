// Stand-in for AwesomeEngine's menus: a MenuManager keeps a stack of menus (objects under its MenuTransform, inactive
// until activated); the top one is the active menu, and the back key (Escape) closes it.
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Gui.Menu
{
    public class Menu : MonoBehaviour
    {
        public bool disableBackButton;

        public virtual void OnStacked() { }
        public virtual void OnUnstacked() { }
    }

    public class MenuManager : Manager<MenuManager>
    {
        /// <summary>The menu shown when the scene starts.</summary>
        public Menu StartMenu;
        public Menu PauseMenu;
        public Transform MenuRoot;
        public bool UseHardwareButtons = true;

        public event Action<Menu> OnMenuActivated;

        private readonly List<Menu> stack = new List<Menu>();

        public Transform MenuTransform { get { return MenuRoot != null ? MenuRoot : transform; } }
        public Menu ActiveMenu { get { return stack.Count > 0 ? stack[stack.Count - 1] : null; } }
        public IList<Menu> MenuStack { get { return stack.AsReadOnly(); } }

        protected override void AwakeManager()
        {
            foreach (Menu menu in MenuTransform.GetComponentsInChildren<Menu>(true))
                menu.gameObject.SetActive(false);
        }

        private void Start()
        {
            if (StartMenu != null && ActiveMenu == null) ActivateMenu(StartMenu, true);
        }

        protected override void UpdateManager()
        {
            stack.RemoveAll(m => m == null);
            Menu active = ActiveMenu;
            if (UseHardwareButtons && UnityEngine.Input.GetKeyDown(KeyCode.Escape) && active != null && !active.disableBackButton && stack.Count > 1)
                DeactivateMenu();
        }

        public T GetMenu<T>() where T : Menu { return (T)GetMenu(typeof(T)); }

        public Menu GetMenu(Type type)
        {
            foreach (Menu menu in MenuTransform.GetComponentsInChildren<Menu>(true))
                if (type.IsInstanceOfType(menu)) return menu;
            return null;
        }

        public T ActivateMenu<T>(bool hideCurrentMenu = true) where T : Menu
        {
            return (T)ActivateMenu(GetMenu<T>(), hideCurrentMenu);
        }

        /// <summary>Puts the menu on top of the stack; the current one is hidden unless it stays visible under it.</summary>
        public virtual Menu ActivateMenu(Menu menu, bool hideCurrentMenu)
        {
            if (menu == null) return null;
            Menu current = ActiveMenu;
            if (current == menu) return menu;
            stack.Remove(menu);
            if (current != null && hideCurrentMenu) current.gameObject.SetActive(false);
            stack.Add(menu);
            menu.gameObject.SetActive(true);
            menu.OnStacked();
            FireOnChangedEvent(menu);
            return menu;
        }

        /// <summary>Closes the active menu and shows the one under it.</summary>
        public void DeactivateMenu()
        {
            Menu current = ActiveMenu;
            if (current == null) return;
            stack.RemoveAt(stack.Count - 1);
            current.gameObject.SetActive(false);
            current.OnUnstacked();
            Menu next = ActiveMenu;
            if (next != null)
            {
                next.gameObject.SetActive(true);
                FireOnChangedEvent(next);
            }
        }

        public void ActivatePauseMenu()
        {
            if (PauseMenu != null) ActivateMenu(PauseMenu, true);
        }

        protected virtual void FireOnChangedEvent(Menu menu)
        {
            if (OnMenuActivated != null) OnMenuActivated(menu);
        }
    }
}
