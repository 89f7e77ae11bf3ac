/*
 * Configures the game's input manager with a default touch control mode and a default steering
 * sensitivity between MinSteerSensitivity and MaxSteerSensitivity.
 */
using AwesomeEngine.Input;
using RenviRel.Input.Touch;

namespace RenviRel.Input
{
    public class OcInputManager : InputManager
    {
        public TouchInputMode DefaultInputMode = TouchInputMode.ArrowPedals;

        public const float MinSteerSensitivity = 1;
        public const float MaxSteerSensitivity = 10;

        /// <summary>
        /// Range limits only the inspector slider to 1–10; values set from code are not clamped by
        /// it.
        /// </summary>
        [UnityEngine.Range(MinSteerSensitivity, MaxSteerSensitivity)]
        public float DefaultSteerSensitivity = 5;
    }
}
