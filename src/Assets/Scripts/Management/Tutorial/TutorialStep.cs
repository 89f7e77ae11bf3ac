/*
 * Base class for tutorial steps. Each step names one menu type, tracks whether the last activated
 * menu is exactly that type, and caches that menu while its context is active so subclasses can
 * fetch it typed through GetMenu.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using System;

namespace RenviRel.Management.Tutorial
{
    public abstract class TutorialStep
    {
        private string Scene;
        private Type MenuType;

        public abstract GuiComponent[] GetInteractableComponents();

        public TutorialStep(Type menuType)
        {
            MenuType = menuType;
        }

        protected TutorialManager TutorialManager { get { return Manager<TutorialManager>.Instance; } }
        public Menu Menu { get; protected set; }
        protected bool isInCorrectMenu { get; set; }

        public virtual void Update() { }

        public virtual void OnMenuActivated(Menu menu)
        {
            // This is an exact type match, so a subclass of MenuType does not count, and a null
            // menu resets the flag to false.
            isInCorrectMenu = menu != null && menu.GetType() == MenuType;
        }

        public virtual bool IsInCorrectContext() { return isInCorrectMenu; }

        public virtual void OnEnteredContext()
        {
            Menu = Manager<MenuManager>.Instance.GetMenu(MenuType);
        }

        public virtual void OnLeftContext()
        {
            Menu = null;
        }

        protected T GetMenu<T>() where T : Menu
        {
            // This gives null when Menu is unset or is not a T.
            return Menu as T;
        }
    }
}
