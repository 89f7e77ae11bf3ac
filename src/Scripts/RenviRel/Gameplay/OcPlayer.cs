/*
 * Update does nothing while input processing is off, when the controlled object is not a Car, when
 * there is no CarHudPart, or while the car's DerbyCarAI is enabled; otherwise it writes steer,
 * motor, brake and, for derby cars, nitro inputs each frame.
 */
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.World;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.Cars.DerbyCar;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Input.Touch;
using RenviRel.Management.Statistics;
using UnityEngine;

namespace RenviRel.Gameplay
{
    /// <summary>
    /// The local player: each frame carries the CarHudPart's controls of the chosen TouchInputMode to the inputs
    /// of the car it controls, unless an AI drives that car.
    /// </summary>
    public class OcPlayer : Player
    {
        private void Update()
        {
            Car car = Controllable as Car;
            CarHudPart hud = HudManager.GetHudPart<CarHudPart>();
            if (!ProcessInput || car == null || hud == null)
            {
                return;
            }

            DerbyCarAI ai = car.GetComponent<DerbyCarAI>();
            // A disabled AI on the car leaves the inputs to the player.
            if (ai != null && ai.enabled)
            {
                return;
            }

            PlayerProfile profile = PlayerProfile.Instance;
            switch (profile.TouchInputMode)
            {
                case TouchInputMode.SteeringWheelSlider:
                    car.SteerInput = hud.SteeringWheel.SteeringAngle;
                    car.MotorInput = hud.SliderAccel.Input;
                    break;

                case TouchInputMode.AccelerometerSliders:
                    // Device tilt along its x axis, scaled by the sensitivity; the value is not
                    // clamped here.
                    car.SteerInput = UnityEngine.Input.acceleration.x * profile.SteerSensitivity;
                    car.MotorInput = GetInput(hud.ButtonPedalAccelGyro, hud.ButtonPedalReverseGyro);
                    break;

                default:
                    // The arrows turn the wheels at a speed set by the steering sensitivity
                    float steer = GetInput(hud.ButtonArrowRight, hud.ButtonArrowLeft);
                    // With sensitivity 2 and 0.02 s frames the input moves 0.04 per frame, so
                    // going from 0 to full right takes 25 frames; releasing both arrows eases it
                    // back to 0 at the same rate.
                    car.SteerInput = Mathf.MoveTowards(car.SteerInput, steer, profile.SteerSensitivity * Time.deltaTime);
                    car.MotorInput = GetInput(hud.ButtonPedalAccel, hud.ButtonPedalReverse);
                    break;
            }
            // Brake is held at 0; the reverse buttons give a negative MotorInput instead.
            car.BrakeInput = 0;

            DerbyCar derbyCar = car as DerbyCar;
            if (derbyCar != null)
            {
                derbyCar.NitroInput = hud.ButtonNitro.IsDown ? 1 : 0;
            }
        }

        private static float GetInput(Button positive, Button negative)
        {
            // Returns 1 or -1, or 0 when neither or both buttons are down.
            return (positive.IsDown ? 1 : 0) - (negative.IsDown ? 1 : 0);
        }
    }
}
