/*
 * A horizontal slider whose state is a normalized value in 0..1, mapped linearly onto
 * MinValue..MaxValue. Dragging sets the value from the input x divided by the on-screen width
 * cached in Awake. Each change moves the Pointer along the bounds, updates ValueText and fires
 * both change callbacks.
 */
using System;
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace RenviRel.Gui.Components
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class Slider : GuiComponent
	{
		public float MinValue = 1f;

		public float MaxValue = 10f;

		public bool RoundValue = true;

		public SpriteRenderer Pointer;

		public string ValueTextFormat = "{0:0.00}";

		private Vector2 sizeOnScreen;
		private float normalizedValue;

		public TextMesh ValueText;

		public Action<float> OnValueChanged;

		public Action<float> OnNormalizedValueChanged;

		public float NormalizedValue
		{
			get { return normalizedValue; }
			set { SetNormalizedValue(value); }
		}

		public float Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		protected override void AwakeComponent()
		{
			base.AwakeComponent();

			sizeOnScreen = GetSizeOnScreen();

			UpdatePointer();
		}

		public override void UpdatePressedDown(Vector3 position)
		{
			base.UpdatePressedDown(position);

			var relativeMousePosition = GetRelativeInputPosition(position);
			// Clamped so that dragging past either end pins the value at 0 or 1.
			NormalizedValue = Mathf.Clamp(relativeMousePosition.x / sizeOnScreen.x, 0f, 1f);
		}

		private void UpdatePointer()
		{
			// The pointer travels along the vertical center of the bounds, from min.x to max.x, at
			// min.z.
			var centerPositionY = Bounds.min.y + Bounds.extents.y;
			var startPosition = new Vector3(Bounds.min.x, centerPositionY, Bounds.min.z);
			var endPosition = new Vector3(Bounds.max.x, centerPositionY, Bounds.min.z);

			var finalPosition = Vector3.Lerp(startPosition, endPosition, normalizedValue);
			Pointer.transform.position = finalPosition;
		}

		protected override void UpdateBoundsAutomatic()
		{
			cachedBounds = GetBounds(gameObject);
		}

		public void SetNormalizedValue(float normalizedValue)
		{
			normalizedValue = Mathf.Clamp(normalizedValue, 0f, 1f);

			// With rounding on, the value snaps to a whole number: for MinValue 1 and MaxValue 10,
			// normalized 0.3 gives 3.7, which rounds to 4 and is stored as 3/9 ≈ 0.333.
			if (RoundValue)
			{
				var val = Mathf.Lerp(MinValue, MaxValue, normalizedValue);
				val = Mathf.Round(val);
				normalizedValue = Mathf.InverseLerp(MinValue, MaxValue, val);
			}

			// Stored before the text and callbacks run, so they see the snapped value.
			this.normalizedValue = normalizedValue;
			UpdatePointer();

			if (ValueText != null)
			{
				ValueText.text = string.Format(ValueTextFormat, Value);
			}

			if (OnNormalizedValueChanged != null)
				OnNormalizedValueChanged(this.normalizedValue);

			if (OnValueChanged != null)
				OnValueChanged(Value);
		}

		public void SetValue(float value)
		{
			// InverseLerp clamps, so values outside the range map to 0 or 1.
			SetNormalizedValue(Mathf.InverseLerp(MinValue, MaxValue, value));
		}

		public float GetValue()
		{
			return Mathf.Lerp(MinValue, MaxValue, normalizedValue);
		}
	}
}
