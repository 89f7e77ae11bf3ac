// Stand-in for AwesomeEngine's GUI manager: the GUI camera and layer, and the input that reaches GUI components
// (a host tap or hold on a component, by the start's commands), unless a blockade before it takes the tap.
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace AwesomeEngine.Gui
{
    public class GuiManager : Manager<GuiManager>
    {
        public UnityEngine.Camera GuiCamera;
        public int GuiLayer;
        public bool IsGuiEnabled = true;

        public event System.Action OnClickedNothing;

        private readonly List<GuiComponent> held = new List<GuiComponent>();

        /// <summary>Host: taps the component (press and release over it).</summary>
        public void Tap(GuiComponent component)
        {
            Vector3 position = ScreenPositionOf(component);
            component.PressDown(position);
            component.UpdatePressedDown(position);
            component.PressUp(position, true);
        }

        /// <summary>Host: presses the component (at that screen position) and keeps it pressed until Release.</summary>
        public void Hold(GuiComponent component, Vector3 position)
        {
            component.PressDown(position);
            component.UpdatePressedDown(position);
            held.Add(component);
        }

        /// <summary>Host: releases every held component.</summary>
        public void Release()
        {
            foreach (GuiComponent component in held.ToArray())
                if (component != null) component.PressUp(ScreenPositionOf(component), true);
            held.Clear();
        }

        /// <summary>Whether a collider that the GUI camera holds in front of it (a blockade) is hit before the component
        /// by a tap on it, and so takes the tap.</summary>
        public bool IsCovered(GuiComponent component)
        {
            if (GuiCamera == null) return false;
            Ray ray = GuiCamera.ScreenPointToRay(ScreenPositionOf(component));
            Bounds bounds = component.Bounds;
            float distance = Vector3.Dot(bounds.center - ray.origin, ray.direction) - Mathf.Abs(Vector3.Dot(bounds.extents, ray.direction));
            RaycastHit hit;
            foreach (Collider c in GuiCamera.GetComponentsInChildren<Collider>())
                if (c.enabled && c.Raycast(ray, out hit, distance)) return true;
            return false;
        }

        public Vector3 ScreenPositionOf(GuiComponent component)
        {
            Vector3 center = component.Bounds.center;
            return GuiCamera != null ? GuiCamera.WorldToScreenPoint(center) : center;
        }

        protected override void UpdateManager()
        {
            held.RemoveAll(c => c == null || !c.gameObject.activeInHierarchy);
            // A held component follows the finger
            foreach (GuiComponent component in held.ToArray())
                component.UpdatePressedDown(UnityEngine.Input.mousePosition);
        }
    }
}
