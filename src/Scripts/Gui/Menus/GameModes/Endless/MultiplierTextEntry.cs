/*
 * Holds the two text fields of one multiplier row built by the wave result menu.
 */
using UnityEngine;

namespace RenviRel.Gui.Menus.GameModes.Endless {
    public class MultiplierTextEntry : MonoBehaviour {
        public TextMesh TextMultiplier;
        public TextMesh TextMultiplication;
    }
}
