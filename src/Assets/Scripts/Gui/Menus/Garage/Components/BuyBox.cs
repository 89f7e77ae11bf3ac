/*
 * Runs a panel for buying a car upgrade. It has several layouts, one per display mode, and shows
 * only one layout root at a time. A buy button forwards clicks to a single bound handler. The
 * mode-to-display lookup is built by Initialize, which both Awake and SetDisplayMode can trigger,
 * so a mode may be set before Awake runs. Every mode change makes the texts visible again and
 * restarts a scale pulse that Update plays once. The box shrinks toward PulsateMinimumScale and
 * back over PulsateTime seconds, then holds its starting scale.
 */
using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Gui.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class BuyBox : MonoBehaviour
  {
    /// <summary>
    /// Length of one pulse in wave units; GetPulsateValue completes one dip and return over 0 to
    /// this value.
    /// </summary>
    private const float pulsateFullWaveTime = 2f;

    public System.Collections.Generic.List<BuyBoxDisplay> Displays;
    /// <summary>
    /// Built from Displays; a later entry with the same mode overwrites an earlier one.
    /// </summary>
    private System.Collections.Generic.Dictionary<DisplayMode, BuyBoxDisplay> displaysByMode;
    public PriceBox PriceBox;
    public float PulsateTime = 1f;
    public Vector3 PulsateMinimumScale = new Vector3(0.8f, 0.8f, 0.8f);
    public SpriteRenderer SpritePriceLarge;
    public Button ButtonBuy;
    private bool initialized;
    public Sprite SpriteBuy;
    private Vector3 startScale;
    /// <summary>
    /// Time since the last Pulsate call. It starts at the full wave length so nothing plays until
    /// Pulsate is called.
    /// </summary>
    private float currentPulsateTime;
    private event BuyClickedHandler OnBuyClicked;

    private void Awake()
    {
      this.Initialize();
    }

    private void Initialize()
    {
      if (this.initialized)
        return;
      this.ButtonBuy.OnClicked += this.OnButtonBuyClicked;
      // Captured once, so every pulse returns to the scale the box had at initialization.
      this.startScale = this.transform.localScale;
      this.currentPulsateTime = pulsateFullWaveTime;
      this.displaysByMode = new System.Collections.Generic.Dictionary<DisplayMode, BuyBoxDisplay>();
      foreach (BuyBoxDisplay current in this.Displays)
        this.displaysByMode[current.DisplayMode] = current;
      this.initialized = true;
    }

    private void OnButtonBuyClicked(GuiComponent sender)
    {
      if (this.OnBuyClicked == null)
        return;
      this.OnBuyClicked();
    }

    public void BindBuyEvent(BuyClickedHandler handler)
    {
      // Clearing first leaves exactly one subscriber, so rebinding for a new product never fires a
      // stale handler.
      this.OnBuyClicked = null;
      this.OnBuyClicked += handler;
      this.SetButtonSprite(this.SpriteBuy);
    }

    public void Pulsate()
    {
      this.currentPulsateTime = 0.0f;
    }

    public void SetButtonSprite(Sprite sprite)
    {
      this.ButtonBuy.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    /// <summary>
    /// Always switches to the Small layout, which restarts the pulse. A price of zero or less shows
    /// as empty text.
    /// </summary>
    public void SetProductInformation(CarUpgrade carUpgrade)
    {
      this.SetDisplayMode(DisplayMode.Small);
      BuyBoxDisplay display = this.GetDisplay(DisplayMode.Small);
      display.TextName.text = carUpgrade.Name;
      display.TextPrice.text = this.GetPriceString(carUpgrade.PriceDollars);
      display.TextPaywall.text = PaywallTimer.GetTimeString(carUpgrade);
    }

    private string GetPriceString(int price)
    {
      return price <= 0 ? string.Empty : price.ToString();
    }

    protected virtual void Update()
    {
      this.UpdatePulsate();
    }

    private void UpdatePulsate()
    {
      // Example with PulsateTime 1: waveSpeed is 2. After 0.5 s waveTime is 1, giving full minimum
      // scale. At 1 s waveTime is 2, back to start scale. Past that, scale stays pinned to
      // startScale.
      float waveSpeed = pulsateFullWaveTime / this.PulsateTime;
      this.currentPulsateTime += Time.deltaTime;
      float waveTime = this.currentPulsateTime * waveSpeed;
      if (waveTime <= pulsateFullWaveTime)
      {
        float pulsateValue = this.GetPulsateValue(waveTime);
        this.transform.localScale = Vector3.Lerp(this.startScale, this.PulsateMinimumScale, pulsateValue);
      }
      else
        this.transform.localScale = this.startScale;
    }

    private float GetPulsateValue(float time)
    {
      // Shifts time so the sine runs from -π/2 to 3π/2, then maps it to 0..1. Inputs 0, 1 and 2
      // give 0, 1 and 0.
      time = -Mathf.PI / 2f + time * Mathf.PI;
      return (Mathf.Sin(time) + 1f) / 2f;
    }

    public void SetDisplayMode(DisplayMode displayMode)
    {
      if (!this.initialized)
        this.Initialize();
      // Reset runs before toggling roots so the newly shown layout starts with all its texts
      // active.
      this.Reset();
      foreach (BuyBoxDisplay current in this.displaysByMode.Values)
        current.Root.gameObject.SetActive(displayMode == current.DisplayMode);
      this.Pulsate();
    }

    public void Reset()
    {
      this.ButtonBuy.gameObject.SetActive(true);
      foreach (BuyBoxDisplay current in this.displaysByMode.Values)
        current.Reset();
    }

    public void Clear()
    {
      this.SetDisplayMode(DisplayMode.None);
    }

    public BuyBoxDisplay GetDisplay(DisplayMode displayMode)
    {
      // Returns null for a mode that has no configured display.
      if (!this.displaysByMode.ContainsKey(displayMode))
        return null;
      return this.displaysByMode[displayMode];
    }

    public delegate void BuyClickedHandler();

    public enum DisplayMode
    {
      None,
      LargeHorizontal,
      LargeVertical,
      Small,
    }

    [System.Serializable]
    public class BuyBoxDisplay
    {
      public DisplayMode DisplayMode;
      public Transform Root;
      public TextMesh TextName;
      public TextMesh TextPrice;
      public TextMesh TextPaywall;

      /// <summary>
      /// Re-activates each text that is assigned; Unity's implicit bool conversion skips unassigned
      /// fields.
      /// </summary>
      public void Reset()
      {
        if (this.TextName)
          this.TextName.gameObject.SetActive(true);
        if (this.TextPrice)
          this.TextPrice.gameObject.SetActive(true);
        if (!this.TextPaywall)
          return;
        this.TextPaywall.gameObject.SetActive(true);
      }
    }
  }
}
