/*
 * Shows a single preview car on a stage and renders it with its own camera into the screen area
 * covered by a world-space rectangle on the GUI. Spawning replaces any previous car and parents it
 * to the spawn point. It makes the rigidbody kinematic without gravity and turns off the driver,
 * wheel roll, suspension animation, shadow blob and wheel colliders. FixedUpdate then turns the
 * car about its vertical axis. ConfigureCamera runs on enable and can be rerun after layout
 * changes.
 */
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class CarDisplay : MonoBehaviour
  {
    /// <summary>
    /// Only the size is used; bounds are centred on this transform and scaled by its lossy scale.
    /// </summary>
    public Rect Rectangle;
    public Camera GuiCamera;
    public Camera Camera;
    public Transform Stage;
    public Transform SpawnPoint;
    public Light Light;
    /// <summary>
    /// Degrees per second about the vertical axis; the sign chooses the direction of spin.
    /// </summary>
    public float CarRotationSpeed = -15f;
    /// <summary>
    /// Accumulated angle. It survives respawns, so a replacement car starts at the angle the
    /// previous one had reached until ResetRotation zeroes it.
    /// </summary>
    private Vector3 carRotEuler;

    public AdvancedCar SpawnedCar { get; private set; }

    private void OnEnable()
    {
      this.ConfigureCamera();
    }

    private void FixedUpdate()
    {
      this.UpdateCarRotation();
    }

    public AdvancedCar SpawnCar(CarSlot carSlot)
    {
      // Spawns the slot's car, then applies the slot's chosen body and wheel skins to it.
      AdvancedCarVisuals visuals = this.SpawnCar(carSlot.Car).VehicleVisuals;
      visuals.SetBodySkin(carSlot.SelectedBodySkin.Skin);
      visuals.SetWheelSkin(carSlot.SelectedWheelsSkin.Skin);
      return this.SpawnedCar;
    }

    public AdvancedCar SpawnCar(AdvancedCar carPrefab)
    {
      if (this.SpawnedCar != null)
        this.DestroyCar();
      Quaternion rotation = Quaternion.Euler(this.carRotEuler);
      // Spawned at the current accumulated angle so the turntable motion carries on across car
      // changes.
      this.SpawnedCar = Instantiate(carPrefab, this.SpawnPoint.position, rotation) as AdvancedCar;
      this.SpawnedCar.transform.parent = this.SpawnPoint;
      // Kinematic with no gravity, so physics never moves the car and only UpdateCarRotation turns
      // it.
      this.SpawnedCar.rigidbody.useGravity = false;
      this.SpawnedCar.rigidbody.isKinematic = true;
      // Overwrites Unity's "(Clone)" suffix; CarSelector shows this name as the car's title.
      this.SpawnedCar.name = carPrefab.name;
      AdvancedCarVisuals vehicleVisuals = this.SpawnedCar.VehicleVisuals;
      vehicleVisuals.SetDriverEnabled(false);
      vehicleVisuals.AnimateWheelRoll = false;
      vehicleVisuals.AnimateSuspension = false;
      vehicleVisuals.UseShadowBlob = false;
      foreach (AwesomeEngine.Props.Vehicles.Cars.WheelData wheel in this.SpawnedCar.WheelData)
      {
        // Colliders are switched off so the stationary preview takes no part in collisions.
        wheel.Collider.gameObject.SetActive(false);
      }
      return this.SpawnedCar;
    }

    public void DestroyCar()
    {
      if (this.SpawnedCar == null)
        return;
      Destroy(this.SpawnedCar.gameObject);
      this.SpawnedCar = null;
    }

    public void ResetRotation()
    {
      this.carRotEuler = Vector3.zero;
      if (this.SpawnedCar == null)
        return;
      // Applied to the transform so the car snaps to zero at once instead of waiting for the next
      // physics step.
      this.SpawnedCar.transform.rotation = Quaternion.Euler(this.carRotEuler);
    }

    private void UpdateCarRotation()
    {
      if (!this.SpawnedCar)
        return;
      // Example: at -15 and a 0.02 s fixed step, the angle drops by 0.3 degrees per step.
      this.carRotEuler.y += Time.deltaTime * this.CarRotationSpeed;
      this.SpawnedCar.rigidbody.rotation = Quaternion.Euler(this.carRotEuler);
    }

    [ContextMenu("Configure camera")]
    public void ConfigureCamera()
    {
      // In play mode the GUI camera comes from GuiManager; from the editor context menu the
      // assigned field is used.
      if (Application.isPlaying)
        this.GuiCamera = Manager<GuiManager>.Instance.GuiCamera;
      Bounds bounds = this.GetBounds();
      Rect rect = this.Camera.rect;
      // Example: if bounds.min projects to (0.25, 0.3) and bounds.max to (0.75, 0.7), the rect
      // becomes x 0.25, y 0.3, width 0.5, height 0.4.
      Vector3 viewportMin = this.GuiCamera.WorldToViewportPoint(bounds.min);
      rect.x = viewportMin.x;
      rect.y = viewportMin.y;
      Vector3 viewportMax = this.GuiCamera.WorldToViewportPoint(bounds.max);
      Vector3 viewportSize = viewportMax - viewportMin;
      rect.width = viewportSize.x;
      rect.height = viewportSize.y;
      this.Camera.rect = rect;
    }

    public void SetBodySkin(Material material)
    {
      if (this.SpawnedCar == null)
        return;
      this.SpawnedCar.VehicleVisuals.SetBodySkin(material);
    }

    public Bounds GetBounds()
    {
      return new Bounds(this.GetCenter(), this.GetSize());
    }

    public Vector3 GetCenter()
    {
      return this.transform.position;
    }

    public Vector3 GetSize()
    {
      // Rect.size is a Vector2, so z is 0 and the bounds are flat in depth.
      return Vector3.Scale(this.Rectangle.size, this.transform.lossyScale);
    }
  }
}
