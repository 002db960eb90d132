/*
 * Drives a color-picker panel: a dragged marker on a circular wheel picks hue and saturation, a
 * slider sets brightness, and the result is kept as an RGB vector. Every input path (SetupUI at
 * start, mouse drags, slider changes, clicks on a palette swatch, or assigning CurrentColor) ends
 * in UpdateSelectorPosition. That method clamps the point to the wheel, converts it to HSV and
 * then RGB, tints the marker and slider, and, when mbUpdateShades is set, rebuilds a five-color
 * palette for the chosen harmony mode. SetupUI must run before any property or handler is used,
 * because all window fields start null.
 */
using System;

using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
	/// <summary>
	/// Wheel geometry is fixed in pixels: the center is at (75,75) in the wheel's coordinates, the
	/// radius is 75, and the marker is a 20×20 window centered on the picked point.
	/// </summary>
	public class ColorWheelSelector
	{
		/// <summary>
		/// The values 20–25 double as the layout export IDs of the mode buttons, and
		/// SwatchType_Click casts a button's ID straight to this enum, so the two must stay equal.
		/// </summary>
		private enum ShadeModes
		{
			Analogous = 20, 
			Monochromatic = 21, 
			Triad = 22, 
			Opposite = 23,
			Compound = 24, 
			Shades = 25
		}
		private Window mTopWin;
		private Window mSelector;
		private Window mColorWheel;
		private Slider mLightnessSlider;
		/// <summary>
		/// True only between a left press on the marker and the matching left release; while set,
		/// mouse moves on the wheel re-pick the color.
		/// </summary>
		private bool mbDragging;
		/// <summary>
		/// The five palette swatch windows, their colors, and the small wheel markers share one
		/// index scheme, and index 2 always holds the base color.
		/// </summary>
		private Window[] mShadeSwatches;
		private Window[] mSubColors;
		private Vector3[] mColors;
		private Button[] mShadeBtns;
		private Button mApplyBtn;
		/// <summary>
		/// When set, the next UpdateSelectorPosition rebuilds the palette and clears the flag;
		/// handlers set it before updating when the palette should follow the new color.
		/// </summary>
		private bool mbUpdateShades = true;
		private Vector3 mStartingColor = default(Vector3);
		private Vector3 mCurrentColor = default(Vector3);
		/// <summary>
		/// Selects which Get…Colors generator fills the palette; changed only through the mode
		/// buttons.
		/// </summary>
		private ColorWheelSelector.ShadeModes mShadeMode = ColorWheelSelector.ShadeModes.Analogous;
		public event EventHandler ColorChange;
		public event EventHandler Accept;
		public event EventHandler Cancel;
		/// <summary>
		/// The three raisers share the single static sArgs instance and do nothing when no handler
		/// is attached.
		/// </summary>
		protected void OnAccept(EventArgs args)
		{
			if (this.Accept != null)
			{
				this.Accept(this, args);
			}
		}
		protected void OnCancel(EventArgs args)
		{
			if (this.Cancel != null)
			{
				this.Cancel(this, args);
			}
		}
		protected void OnColorChange(EventArgs args)
		{
			if (this.ColorChange != null)
			{
				this.ColorChange(this, args);
			}
		}
		public Vector3 StartingColor
		{
			get
			{
				return this.mStartingColor;
			}
			// Also sets CurrentColor, so the marker and slider move to the starting color at once.
			set
			{
				this.mStartingColor = value;
				this.CurrentColor = value;
			}
		}
		public Vector3 CurrentColor
		{
			get
			{
				return this.mCurrentColor;
			}
			// mCurrentColor is not stored directly: the color is rebuilt from the marker point and
			// the integer slider value, so the stored RGB may differ slightly from the value
			// assigned. The palette is rebuilt only if mbUpdateShades is already set.
			set
			{
				float hue;
				float saturation;
				float value2;
				ColorWheelSelector.ColorToHSV(value.x, value.y, value.z, out hue, out saturation, out value2);
				// Brightness in 0..1 is scaled to the slider's integer range and truncated; for
				// example 0.5 on a 0..100 slider gives 50.
				this.mLightnessSlider.Value = (int)(value2 * (float)this.mLightnessSlider.MaxValue);
				Vector2 position = ColorWheelSelector.PointFromColor(hue, saturation);
				if (this.UpdateSelectorPosition(position))
				{
					this.OnColorChange(ColorWheelSelector.sArgs);
				}
			}
		}
		/// <summary>
		/// Returns the array object itself; each palette rebuild swaps in a new array, so a caller
		/// holding an older reference keeps the old colors.
		/// </summary>
		public Vector3[] ColorShades
		{
			get
			{
				return this.mColors;
			}
		}
		public Button ApplyButton
		{
			get
			{
				return this.mApplyBtn;
			}
		}
		public Window TopWindow
		{
			get
			{
				return this.mTopWin;
			}
		}
		/// <summary>
		/// Loads the main layout, looks up child windows by export ID, creates five small marker
		/// windows inside the wheel, and wires all event handlers. It throws if the main layout
		/// cannot be loaded, and it must run once before the panel is used.
		/// </summary>
		public void SetupUI()
		{
			Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("DesignMode_ColorWheel_Subpanel", 0u));
			if (layout == null)
			{
				throw new NullReferenceException("Error loading layout!");
			}
			this.mTopWin = (layout.GetWindowByExportID(1) as Window);
			this.mTopWin.Visible = false;
			this.mSelector = (layout.GetWindowByExportID(6) as Window);
			this.mColorWheel = (layout.GetWindowByExportID(2) as Window);
			this.mLightnessSlider = (layout.GetWindowByExportID(7) as Slider);
			this.mShadeSwatches = new Window[5];
			this.mColors = new Vector3[5];
			this.mSubColors = new Window[5];
			// One button per ShadeModes member, six in all, read from export IDs 20 up to 25.
			this.mShadeBtns = new Button[Enum.GetValues(typeof(ColorWheelSelector.ShadeModes)).Length];
			for (int i = 0; i < 5; i++)
			{
				// Each marker comes from its own copy of the subcolor layout, so the five markers
				// are separate windows; they stay hidden until a mode with marker positions is
				// drawn.
				Layout layout2 = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("DesignMode_ColorWheel_Subcolor", 0u));
				this.mSubColors[i] = (layout2.GetWindowByExportID(1) as Window);
				this.mColorWheel.AddChild(this.mSubColors[i]);
				this.mSubColors[i].Visible = false;
				// Swatches use export IDs 10–14; the index into mShadeSwatches is how
				// ShadeSwatch_MouseDown finds the matching color.
				this.mShadeSwatches[i] = (layout.GetWindowByExportID(10 + i) as Window);
				this.mShadeSwatches[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(this.ShadeSwatch_MouseDown);
				this.mColors[i] = default(Vector3);
			}
			for (int j = 0; j < this.mShadeBtns.Length; j++)
			{
				this.mShadeBtns[j] = (layout.GetWindowByExportID(20 + j) as Button);
				this.mShadeBtns[j].Click += new UIEventHandler<UIButtonClickEventArgs>(this.SwatchType_Click);
			}
			this.mColorWheel.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.ColorWheel_MouseDown);
			this.mColorWheel.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.ColorWheel_MouseMove);
			this.mColorWheel.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.ColorWheel_MouseUp);
			this.mLightnessSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.LightnessSlider_SliderValueChange);
			Window window = layout.GetWindowByExportID(5) as Window;
			window.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.Cancel_MouseDown);
			Window window2 = layout.GetWindowByExportID(4) as Window;
			window2.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.Accept_MouseDown);
			this.mApplyBtn = (layout.GetWindowByExportID(50) as Button);
			// Computes the first color from wherever the layout placed the marker, which also
			// builds the palette and clears the flag; setting the flag again makes the next update
			// rebuild the palette once more.
			this.UpdateSelectorPosition();
			this.mbUpdateShades = true;
		}
        /// <summary>
        /// Clears the selected state on every other mode button, switches the mode from the clicked
        /// button's ID, and redraws the palette at the current marker position.
        /// </summary>
        private void SwatchType_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            foreach (Button button in this.mShadeBtns)
            {
                if (button != sender)
                {
                    button.Selected = false;
                }
            }

            this.mShadeMode = (ShadeModes)sender.ID;
            this.mbUpdateShades = true;
            this.UpdateSelectorPosition();
        }
        private void Accept_MouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            this.OnAccept(ColorWheelSelector.sArgs);
        }
        private void Cancel_MouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            this.OnCancel(ColorWheelSelector.sArgs);
        }
        /// <summary>
        /// Moves the marker and slider to the clicked swatch's color. This handler does not set
        /// mbUpdateShades itself, so choosing from the palette does not rebuild the palette around
        /// the new pick.
        /// </summary>
        private void ShadeSwatch_MouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // A sender that is not one of the five swatches gives -1 and is ignored.
            int colorIndex = Array.IndexOf(this.mShadeSwatches, sender as Window);
            if (colorIndex == -1)
            {
                return;
            }

            Vector3 newColor = this.mColors[colorIndex];
            float hue, saturation, value;
            ColorWheelSelector.ColorToHSV(newColor.x, newColor.y, newColor.z, out hue, out saturation, out value);

            this.mLightnessSlider.Value = (int)(value * (float)this.mLightnessSlider.MaxValue);

            Vector2 position = ColorWheelSelector.PointFromColor(hue, saturation);
            if (this.UpdateSelectorPosition(position))
            {
                this.OnColorChange(ColorWheelSelector.sArgs);
            }
        }
        /// <summary>
        /// A brightness change keeps hue and saturation but rebuilds the palette, and it raises
        /// ColorChange only if the RGB actually changed.
        /// </summary>
        private void LightnessSlider_SliderValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            this.mbUpdateShades = true;
            if (this.UpdateSelectorPosition())
            {
                this.OnColorChange(ColorWheelSelector.sArgs);
            }
        }
        /// <summary>
        /// Ends a drag only on a left-button release while dragging, and hands mouse capture back.
        /// </summary>
        private void ColorWheel_MouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (this.mbDragging && (eventArgs.MouseKey & MouseKeys.kMouseLeft) == MouseKeys.kMouseLeft)
            {
                this.mbDragging = false;
                UIManager.ReleaseCapture(InputContext.kICMouse, this.mColorWheel);
            }
        }
        private void ColorWheel_MouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (this.mbDragging)
            {
                this.mbUpdateShades = true;
                if (this.UpdateSelectorPosition(eventArgs.MousePosition))
                {
                    this.OnColorChange(ColorWheelSelector.sArgs);
                }
            }
        }
        /// <summary>
        /// A drag starts only when the left button goes down inside the marker's own rectangle;
        /// clicks elsewhere on the wheel do nothing. Capturing the mouse keeps move and up events
        /// coming to the wheel even when the pointer leaves it.
        /// </summary>
        private void ColorWheel_MouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if ((eventArgs.MouseKey & MouseKeys.kMouseLeft) != MouseKeys.kMouseLeft)
            {
                return;
            }

            Vector2 mousePos = eventArgs.MousePosition;
            Rect area = this.mSelector.Area;
            // Left and top edges are inclusive and right and bottom edges exclusive, the same rule
            // used for a 20-pixel box from TopLeft.
            if (mousePos.x < area.TopLeft.x || mousePos.x >= area.BottomRight.x ||
                mousePos.y < area.TopLeft.y || mousePos.y >= area.BottomRight.y)
            {
                return;
            }

            this.mbDragging = true;
            this.mbUpdateShades = true;
            UIManager.SetCaptureTarget(InputContext.kICMouse, this.mColorWheel);

            if (this.UpdateSelectorPosition(mousePos))
            {
                this.OnColorChange(ColorWheelSelector.sArgs);
            }
        }
        /// <summary>
        /// Recomputes the color at the marker's current center, TopLeft plus the 10-pixel half
        /// size, for example after a mode or brightness change.
        /// </summary>
        private bool UpdateSelectorPosition()
        {
            Rect area = this.mSelector.Area;
            Vector2 vector = area.TopLeft;
            return this.UpdateSelectorPosition(new Vector2(vector.x + 10f, vector.y + 10f));
        }

        /// <summary>
        /// The constants below record the sizes, but the methods use the literals 10, 75, 5 and
        /// 0.017453292 directly, so editing a constant alone changes nothing.
        /// </summary>
        private static EventArgs sArgs = new EventArgs();
        private const int kSelectorSize = 10;
        private const int kWheelRadius = 75;
        private const int kNumShades = 5;
        private const float kDegToRad = 0.017453292f;
        /// <summary>
        /// Piecewise-linear map between hue in degrees and wheel angle: consecutive entries bound
        /// one 30° sector of angle, and entries above 360 continue past the wrap so that the
        /// sectors around angle 0 interpolate across it.
        /// </summary>
        private static float[] sHues = new float[]
		{
			47f, 59f, 97f, 135f, 170f, 199f, 236f, 270f, 305f, 360f, 
			378f, 395f, 407f, 407f
		};

		/// <summary>
		/// Turns a hue in 0..1 into a wheel angle in degrees by finding the table sector that holds
		/// the hue. For example 0.25 gives 90°, the first entry above it is 97 at index 2, and the
		/// result is 30 + (90−59)/(97−59)·30 ≈ 54.5°.
		/// </summary>
		public static float AngleFromHue(float hue)
		{
			hue *= 360f;
			// Hues at or below the first entry are lifted by 360 so they land in the 360–407 tail,
			// which makes any later match index at least 1. A hue of exactly 47° finds no larger
			// entry and keeps 0, which is also the angle 47° maps to.
			if (hue <= ColorWheelSelector.sHues[0])
			{
				hue += 360f;
			}
			float result = 0f;
			int i = 0;
			int num = ColorWheelSelector.sHues.Length - 1;
			while (i < num)
			{
				if (ColorWheelSelector.sHues[i] > hue)
				{
					result = (float)((i - 1) * 30);
					float num2 = ColorWheelSelector.sHues[i - 1];
					float num3 = ColorWheelSelector.sHues[i];
					float num4 = num3 - num2;
					result += (hue - num2) / num4 * 30f;
					break;
				}
				i++;
			}
			return result;
		}
		/// <summary>
		/// Inverse of AngleFromHue: the angle picks a 30° sector, and the hue is interpolated
		/// between that sector's two table entries, wrapped back into 0..1. For example 45° gives
		/// sector 1 at the halfway point, so (59+97)/2/360 ≈ 0.217. The angle must lie in 0..390,
		/// which callers keep by wrapping at 360, or the table index goes out of range.
		/// </summary>
		public static float HueFromAngle(float angle)
		{
			float result = 0f;
			int num = (int)Math.Floor((double)(angle / 30f));
			float num2 = (angle - (float)num * 30f) / 30f;
			float num3 = ColorWheelSelector.sHues[num] / 360f;
			if (num3 >= 1f)
			{
				num3 -= 1f;
			}
			float num4 = ColorWheelSelector.sHues[num + 1] / 360f;
			if (num4 > 1f)
			{
				num4 -= 1f;
			}
			result = num3 + (num4 - num3) * num2;
			return result;
		}
		public static Vector2 DirectionFromHue(float hue)
		{
			float num = ColorWheelSelector.AngleFromHue(hue);
			return ColorWheelSelector.DirectionFromAngle(num);
		}
		public static Vector2 DirectionFromAngle(float angle)
		{
			angle *= 0.017453292f;
			// Angle 0 points up (screen y grows downward) and 90° points left, so angles increase
			// counterclockwise on screen; ColorFromPoint uses the same convention.
			Vector2 result = new Vector2((float)(-(float)Math.Sin((double)angle)), (float)(-(float)Math.Cos((double)angle)));
			result.Normalize();
			return result;
		}
		/// <summary>
		/// Maps hue and saturation to a point in the wheel's coordinates: the hue's direction
		/// scaled by saturation times the radius, then shifted to the center.
		/// </summary>
		public static Vector2 PointFromColor(float hue, float saturation)
		{
			Vector2 vector = ColorWheelSelector.DirectionFromHue(hue);
			float num = saturation * 75f;
			vector.x *= num;
			vector.y *= num;
			vector.x += 75f;
			vector.y += 75f;
			return vector;
		}
		/// <summary>
		/// Reverses PointFromColor: the distance from center over 75 gives saturation, the
		/// direction gives an angle and then a hue, and the brightness is read from the slider. The
		/// point is not clamped here, so a point outside the wheel yields saturation above 1;
		/// UpdateSelectorPosition clamps before calling.
		/// </summary>
		public void ColorFromPoint(Vector2 mousePos, out float hue, out float saturation, out float lightness)
		{
			Vector2 vector = mousePos;
			vector.x -= 75f;
			vector.y -= 75f;
			float num = vector.Length();
			if (num > 0f)
			{
				vector.x /= num;
				vector.y /= num;
			}
			// atan2(x, −y) measures the clockwise angle from straight up as a fraction of a turn;
			// subtracting it from 1 turns it counterclockwise to match DirectionFromAngle. For
			// example, a point straight left gives −0.25, then 0.75, then 0.25, which is 90°.
			float num2 = (float)Math.Atan2((double)vector.x, (double)(-(double)vector.y)) / 6.28318548f;
			if (num2 < 0f)
			{
				num2 += 1f;
			}
			num2 = 1f - num2;
			num2 *= 360f;
			hue = ColorWheelSelector.HueFromAngle(num2);
			// At the exact center the saturation is 0, so whatever hue atan2 yields has no effect
			// on the color.
			saturation = num / 75f;
			lightness = (float)this.mLightnessSlider.Value / (float)this.mLightnessSlider.MaxValue;
		}
		/// <summary>
		/// Clamps the point into the wheel, moves the marker there, and derives the color. It
		/// stores and tints the marker only when the RGB changed, tints the slider with the
		/// full-brightness color, and rebuilds the palette if flagged. It returns whether the color
		/// changed, which callers use to decide on raising ColorChange.
		/// </summary>
		private bool UpdateSelectorPosition(Vector2 mousePos)
		{
			bool result = false;
			Vector2 vector = mousePos;
			vector.x -= 75f;
			vector.y -= 75f;
			float num = vector.Length();
			// A point beyond the radius is pulled onto the rim along the same direction: unit
			// vector times 75 plus the center.
			if (num > 75f)
			{
				vector.x /= num;
				vector.y /= num;
				num = 75f;
				mousePos = vector;
				mousePos.x *= num;
				mousePos.y *= num;
				mousePos.x += num;
				mousePos.y += num;
			}
			Rect area = this.mSelector.Area;
			Vector2 topLeft = area.TopLeft;
			Vector2 bottomRight = area.BottomRight;
			topLeft.x = mousePos.x - 10f;
			topLeft.y = mousePos.y - 10f;
			bottomRight.x = mousePos.x + 10f;
			bottomRight.y = mousePos.y + 10f;
			area.TopLeft = topLeft;
			area.BottomRight = bottomRight;
			this.mSelector.Area = area;
			float num2;
			float num3;
			float num4;
			this.ColorFromPoint(mousePos, out num2, out num3, out num4);
			float num5;
			float num6;
			float num7;
			ColorWheelSelector.HSVtoColor(num2, num3, num4, out num5, out num6, out num7);
			if (this.mCurrentColor.x != num5 || this.mCurrentColor.y != num6 || this.mCurrentColor.z != num7)
			{
				result = true;
				this.mCurrentColor.Set(num5, num6, num7);
				Color background = new Color((int)(this.mCurrentColor.x * 255f), (int)(this.mCurrentColor.y * 255f), (int)(this.mCurrentColor.z * 255f));
				this.mSelector.ShadeColor = background;
			}
			// The slider tint uses the same hue and saturation at full value, so the slider always
			// shows the brightest version of the picked hue.
			ColorWheelSelector.HSVtoColor(num2, num3, 1f, out num5, out num6, out num7);
			this.mLightnessSlider.ShadeColor = new Color((int)(num5 * 255f), (int)(num6 * 255f), (int)(num7 * 255f));
			if (this.mbUpdateShades)
			{
				// The flag is cleared before the generators run, so one request produces exactly
				// one rebuild.
				this.mbUpdateShades = false;
				Vector3[] array;
				// Only the Analogous, Triad and Compound generators fill marker positions; for the
				// other modes this stays null and the markers are hidden.
				Vector2[] array2 = null;
				switch (this.mShadeMode)
				{
				case ColorWheelSelector.ShadeModes.Analogous:
					array2 = new Vector2[5];
					array = ColorWheelSelector.GetAnalogousColors(num2, num3, num4, ref array2);
					break;
				case ColorWheelSelector.ShadeModes.Monochromatic:
					array = ColorWheelSelector.GetMonochromaticColors(num2, num3, num4);
					break;
				case ColorWheelSelector.ShadeModes.Triad:
					array2 = new Vector2[5];
					array = ColorWheelSelector.GetTriadColors(num2, num3, num4, ref array2);
					break;
				case ColorWheelSelector.ShadeModes.Opposite:
					array = ColorWheelSelector.GetComplementaryColors(num2, num3, num4);
					break;
				case ColorWheelSelector.ShadeModes.Compound:
					array2 = new Vector2[5];
					array = ColorWheelSelector.GetCompoundColors(num2, num3, num4, ref array2);
					break;
				case ColorWheelSelector.ShadeModes.Shades:
					array = ColorWheelSelector.GetShadesColors(num2, num3, num4);
					break;
				default:
					array = new Vector3[5];
					break;
				}
				this.mColors = array;
				for (int i = 0; i < 5; i++)
				{
					Color color = new Color((int)(array[i].x * 255f), (int)(array[i].y * 255f), (int)(array[i].z * 255f));
					this.mShadeSwatches[i].FillColor = color;
					if (array2 != null)
					{
						mousePos = array2[i];
						// Each marker is a 6×6 rectangle centered on its computed point.
						area = new Rect(mousePos.x - 3f, mousePos.y - 3f, mousePos.x + 3f, mousePos.y + 3f);
						this.mSubColors[i].Area = area;
					}
					this.mSubColors[i].FillColor = color;
					this.mSubColors[i].Visible = (array2 != null);
				}
			}
			return result;
		}


		/// <summary>
		/// Builds a five-color set from the base color, two colors 30° away, and two near the
		/// opposite side, at 165° and 150°. Each tweak of saturation or value folds back into range
		/// instead of clamping; for example, base saturation 0.5 and value 0.9 give index 0
		/// saturation 0.6 and value 0.7. Marker points are written only when dirs is not null.
		/// </summary>
		public static Vector3[] GetCompoundColors(float hue, float saturation, float lightness, ref Vector2[] dirs)
		{
			Vector3[] array = new Vector3[5];
			Vector2 vector;
			float red;
			float green;
			float blue;
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			if (dirs != null)
			{
				dirs[2].Set(0f, 0f);
			}


			// AngleFromHue returns at most 360, so one subtraction of 360 after adding an offset
			// keeps the angle in range for HueFromAngle.
			float num = ColorWheelSelector.AngleFromHue(hue);
			num += 30f;
			if (num > 360f)
			{
				num -= 360f;
			}
			// Saturation +0.1, or −0.1 net if that passes 1.
			float num2 = saturation + 0.1f;
			if (num2 > 1f)
			{
				num2 -= 0.2f;
			}
			// Value −0.2, or +0.2 net if the result falls below 0.6.
			float num3 = lightness - 0.2f;
			if (num3 < 0.6f)
			{
				num3 += 0.4f;
			}
			float num4 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num4;
				vector.y *= num4;
				vector.x += 75f;
				vector.y += 75f;
				dirs[0] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num3, out red, out green, out blue);
			array[0].Set(red, green, blue);


			num = ColorWheelSelector.AngleFromHue(hue);
			num += 30f;
			if (num > 360f)
			{
				num -= 360f;
			}
			// Index 1 shares index 0's angle but drops saturation by 0.4 (net +0.4 below 0.1) and
			// value by 0.4 (net +0.4 below 0.2).
			num2 = saturation - 0.4f;
			if (num2 < 0.1f)
			{
				num2 += 0.8f;
			}
			num3 = lightness - 0.4f;
			if (num3 < 0.2f)
			{
				num3 += 0.8f;
			}
			num4 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num4;
				vector.y *= num4;
				vector.x += 75f;
				vector.y += 75f;
				dirs[1] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num3, out red, out green, out blue);
			array[1].Set(red, green, blue);


			// For index 3 the marker point is computed every time, but stored only if dirs is
			// given; value is raised to at least 0.2.
			num = ColorWheelSelector.AngleFromHue(hue);
			num += 165f;
			if (num > 360f)
			{
				num -= 360f;
			}
			num2 = saturation - 0.25f;
			if (num2 < 0.1f)
			{
				num2 += 0.5f;
			}
			num3 = lightness;
			if (num3 < 0.2f)
			{
				num3 = 0.2f;
			}
			num4 = num2 * 75f;
			vector = ColorWheelSelector.DirectionFromAngle(num);
			vector.x *= num4;
			vector.y *= num4;
			vector.x += 75f;
			vector.y += 75f;
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num3, out red, out green, out blue);
			array[3].Set(red, green, blue);
			if (dirs != null)
			{
				dirs[3] = vector;
			}


			num = ColorWheelSelector.AngleFromHue(hue);
			num += 150f;
			if (num > 360f)
			{
				num -= 360f;
			}
			// Saturation −0.1, but +0.1 net whenever that is below 0.8; value follows the same
			// rule as index 0.
			num2 = saturation - 0.1f;
			if (num2 < 0.8f)
			{
				num2 += 0.2f;
			}
			num3 = lightness - 0.2f;
			if (num3 < 0.6f)
			{
				num3 += 0.4f;
			}
			num4 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num4;
				vector.y *= num4;
				vector.x += 75f;
				vector.y += 75f;
				dirs[4] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num3, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Builds two variants of the base hue and two of the hue 180° around the wheel, computed
		/// in wheel angle rather than raw hue. Index 0 is lighter and less saturated (floored at
		/// 0.1, capped at 1), index 1 is darker, and indices 3 and 4 use the opposite hue. No
		/// marker positions are produced.
		/// </summary>
		public static Vector3[] GetComplementaryColors(float hue, float saturation, float lightness)
		{
			Vector3[] array = new Vector3[5];
			float red;
			float green;
			float blue;
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			float hue2 = hue;
			float num = saturation - 0.1f;
			if (num < 0.1f)
			{
				num = 0.1f;
			}
			float num2 = lightness + 0.3f;
			if (num2 > 1f)
			{
				num2 = 1f;
			}
			ColorWheelSelector.HSVtoColor(hue2, num, num2, out red, out green, out blue);
			array[0].Set(red, green, blue);
			hue2 = hue;
			num = saturation;
			num2 = lightness - 0.3f;
			// Value −0.3, or +0.3 net if that drops below 0.2; for example 0.4 becomes 0.1 and
			// then 0.7.
			if (num2 < 0.2f)
			{
				num2 += 0.6f;
			}
			ColorWheelSelector.HSVtoColor(hue2, num, num2, out red, out green, out blue);
			array[1].Set(red, green, blue);
			float num3 = ColorWheelSelector.AngleFromHue(hue);
			if (num3 >= 180f)
			{
				num3 -= 180f;
			}
			else
			{
				num3 += 180f;
			}
			hue2 = ColorWheelSelector.HueFromAngle(num3);
			num = saturation + 0.2f;
			if (num > 1f)
			{
				num = 1f;
			}
			num2 = lightness - 0.3f;
			if (num2 < 0.2f)
			{
				num2 += 0.6f;
			}
			ColorWheelSelector.HSVtoColor(hue2, num, num2, out red, out green, out blue);
			array[3].Set(red, green, blue);
			num = saturation;
			num2 = lightness;
			ColorWheelSelector.HSVtoColor(hue2, num, num2, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Builds colors at +120° and +240° on the wheel plus a variant of the base hue. The marker
		/// for index 0 sits at radius (saturation−0.1)·75, folded up by 0.2 below 0.1, while its
		/// color keeps the base saturation and value. Index 1's marker points along the base hue's
		/// own direction.
		/// </summary>
		public static Vector3[] GetTriadColors(float hue, float saturation, float lightness, ref Vector2[] dirs)
		{
			Vector3[] array = new Vector3[5];
			Vector2 vector = new Vector2(0f, 0f);
			float red;
			float green;
			float blue;
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			if (dirs != null)
			{
				dirs[2] = vector;
			}
			float num = ColorWheelSelector.AngleFromHue(hue);
			num += 120f;
			if (num > 360f)
			{
				num -= 360f;
			}
			float num2 = saturation - 0.1f;
			if (num2 < 0.1f)
			{
				num2 += 0.2f;
			}
			float num3 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[0] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), saturation, lightness, out red, out green, out blue);
			array[0].Set(red, green, blue);
			num2 = saturation + 0.1f;
			if (num2 > 1f)
			{
				num2 -= 0.2f;
			}
			float num4 = lightness - 0.3f;
			if (num4 < 0.2f)
			{
				num4 += 0.6f;
			}
			num3 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromHue(hue);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[1] = vector;
			}
			ColorWheelSelector.HSVtoColor(hue, num2, num4, out red, out green, out blue);
			array[1].Set(red, green, blue);


			num = ColorWheelSelector.AngleFromHue(hue);
			num += 240f;
			if (num > 360f)
			{
				num -= 360f;
			}
			num2 = saturation + 0.1f;
			if (num2 > 1f)
			{
				num2 -= 0.2f;
			}
			num4 = lightness - 0.2f;
			if (num4 < 0.2f)
			{
				num4 += 0.4f;
			}
			num3 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[3] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num4, out red, out green, out blue);
			array[3].Set(red, green, blue);


			// Index 4 repeats the +240° angle with smaller tweaks: saturation +0.05 (−0.05 net
			// past 1, floored at 0.1) and value −0.3 (+0.3 net below 0.4).
			num = ColorWheelSelector.AngleFromHue(hue);
			num += 240f;
			if (num > 360f)
			{
				num -= 360f;
			}
			num2 = saturation + 0.05f;
			if (num2 > 1f)
			{
				num2 -= 0.1f;
			}
			if (num2 < 0.1f)
			{
				num2 = 0.1f;
			}
			num4 = lightness - 0.3f;
			if (num4 < 0.4f)
			{
				num4 += 0.6f;
			}
			num3 = num2 * 75f;
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[4] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num), num2, num4, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Keeps the hue and varies only saturation and value: index 0 has lower saturation,
		/// indices 1 and 4 lower value, and index 3 both. Each drop folds upward when too small;
		/// for example value 0.6 gives 0.1 for index 1, which then becomes 0.9.
		/// </summary>
		public static Vector3[] GetMonochromaticColors(float hue, float saturation, float lightness)
		{
			float red;
			float green;
			float blue;
			Vector3[] array = new Vector3[5];
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			float num = saturation - 0.3f;
			if (num < 0.1f)
			{
				num += 0.6f;
			}
			ColorWheelSelector.HSVtoColor(hue, num, lightness, out red, out green, out blue);
			array[0].Set(red, green, blue);
			float num2 = lightness - 0.5f;
			if (num2 <= 0.2f)
			{
				num2 += 0.8f;
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num2, out red, out green, out blue);
			array[1].Set(red, green, blue);
			num = saturation - 0.3f;
			if (num < 0.1f)
			{
				num += 0.6f;
			}
			num2 = lightness - 0.5f;
			if (num2 <= 0.2f)
			{
				num2 += 0.8f;
			}
			ColorWheelSelector.HSVtoColor(hue, num, num2, out red, out green, out blue);
			array[3].Set(red, green, blue);
			num2 = lightness - 0.2f;
			if (num2 <= 0.2f)
			{
				num2 += 0.8f;
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num2, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Places four neighbors at +16°, +32°, −16° and −32° of wheel angle. Indices 0 and 3 use
		/// value −0.1, floored at 0.2, and indices 1 and 4 keep the base value. Every marker shares
		/// one radius.
		/// </summary>
		public static Vector3[] GetAnalogousColors(float hue, float saturation, float lightness, ref Vector2[] dirs)
		{
			Vector3[] array = new Vector3[5];
			Vector2 vector = new Vector2(0f, 0f);
			float num = 16f;
			float num2 = lightness - 0.1f;
			if (num2 < 0.2f)
			{
				num2 = 0.2f;
			}
			// Saturation is raised by 0.05 and reflected off 1 (1.02 becomes 0.98); this also
			// changes the base color at index 2, so it can differ from the current color.
			saturation += 0.05f;
			if (saturation > 1f)
			{
				saturation = 1f - (saturation - 1f);
			}
			float num3 = saturation * 75f;
			float red;
			float green;
			float blue;
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			if (dirs != null)
			{
				dirs[2] = vector;
			}
			float num4 = ColorWheelSelector.AngleFromHue(hue);
			num4 += num;
			// Angles are wrapped in both directions here because the offsets can go negative.
			if (num4 < 0f)
			{
				num4 += 360f;
			}
			if (num4 > 360f)
			{
				num4 -= 360f;
			}
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num4);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[0] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num4), saturation, num2, out red, out green, out blue);
			array[0].Set(red, green, blue);
			num4 += num;
			if (num4 < 0f)
			{
				num4 += 360f;
			}
			if (num4 > 360f)
			{
				num4 -= 360f;
			}
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num4);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[1] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num4), saturation, lightness, out red, out green, out blue);
			array[1].Set(red, green, blue);
			num4 = ColorWheelSelector.AngleFromHue(hue);
			num4 -= num;
			if (num4 < 0f)
			{
				num4 += 360f;
			}
			if (num4 > 360f)
			{
				num4 -= 360f;
			}
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num4);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[3] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num4), saturation, num2, out red, out green, out blue);
			array[3].Set(red, green, blue);
			num4 -= num;
			if (num4 < 0f)
			{
				num4 += 360f;
			}
			if (num4 > 360f)
			{
				num4 -= 360f;
			}
			if (dirs != null)
			{
				vector = ColorWheelSelector.DirectionFromAngle(num4);
				vector.x *= num3;
				vector.y *= num3;
				vector.x += 75f;
				vector.y += 75f;
				dirs[4] = vector;
			}
			ColorWheelSelector.HSVtoColor(ColorWheelSelector.HueFromAngle(num4), saturation, lightness, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Keeps hue and saturation and changes only value, by +0.3, +0.55, +0.05 and −0.1. Results
		/// under 0.2 become 0.2, and results over 1 keep their fractional part plus 0.2. For
		/// example, base value 0.9 gives 1.2, which becomes 0.4, and 1.45, which becomes 0.65.
		/// </summary>
		public static Vector3[] GetShadesColors(float hue, float saturation, float lightness)
		{
			Vector3[] array = new Vector3[5];
			float red;
			float green;
			float blue;
			ColorWheelSelector.HSVtoColor(hue, saturation, lightness, out red, out green, out blue);
			array[2].Set(red, green, blue);
			float num = lightness + 0.3f;
			if (num < 0.2f)
			{
				num = 0.2f;
			}
			else
			{
				if (num > 1f)
				{
					num %= 1f;
					num += 0.2f;
				}
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num, out red, out green, out blue);
			array[0].Set(red, green, blue);
			num = lightness + 0.55f;
			if (num < 0.2f)
			{
				num = 0.2f;
			}
			else
			{
				if (num > 1f)
				{
					num %= 1f;
					num += 0.2f;
				}
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num, out red, out green, out blue);
			array[1].Set(red, green, blue);
			num = lightness + 0.05f;
			if (num < 0.2f)
			{
				num = 0.2f;
			}
			else
			{
				if (num > 1f)
				{
					num %= 1f;
					num += 0.2f;
				}
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num, out red, out green, out blue);
			array[3].Set(red, green, blue);
			num = lightness - 0.1f;
			if (num < 0.2f)
			{
				num = 0.2f;
			}
			else
			{
				if (num > 1f)
				{
					num %= 1f;
					num += 0.2f;
				}
			}
			ColorWheelSelector.HSVtoColor(hue, saturation, num, out red, out green, out blue);
			array[4].Set(red, green, blue);
			return array;
		}
		/// <summary>
		/// Converts HSV, each in 0..1, to RGB in 0..1 by the six-sector method: the sector is
		/// floor(h/60), and p, q and t are the low, falling and rising channels. For example, hue
		/// 0.5 with s = v = 1 gives sector 3 and f = 0, so RGB is (0, 1, 1). A sector outside 0..5,
		/// such as from a negative hue, matches no case and leaves black.
		/// </summary>
		private static void HSVtoColor(float hue, float saturation, float value, out float red, out float green, out float blue)
		{
			double h = (double)hue * 360.0 % 360.0;
			double s = (double)saturation;
			double v = (double)value;
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			// Zero saturation is gray at brightness v, whatever the hue.
			if (s == 0.0)
			{
				num = v;
				num2 = v;
				num3 = v;
			}
			else
			{
				double num4 = h / 60.0;
				int num5 = (int)Math.Floor(num4);
				double num6 = num4 - (double)num5;
				double num7 = v * (1.0 - s);
				double num8 = v * (1.0 - s * num6);
					double num9 = v * (1.0 - s * (1.0 - num6));
				switch (num5)
				{
				case 0:
					num = v;
					num2 = num9;
					num3 = num7;
					break;
				case 1:
					num = num8;
					num2 = v;
					num3 = num7;
					break;
				case 2:
					num = num7;
					num2 = v;
					num3 = num9;
					break;
				case 3:
					num = num7;
					num2 = num8;
					num3 = v;
					break;
				case 4:
					num = num9;
					num2 = num7;
					num3 = v;
					break;
				case 5:
					num = v;
					num2 = num7;
					num3 = num8;
					break;
				}
			}
			red = (float)num;
			green = (float)num2;
			blue = (float)num3;
		}
		/// <summary>
		/// Converts RGB in 0..1 to hue, saturation and value, each in 0..1. The locals are named
		/// unusually: hueVal carries the saturation, and num first holds the max−min spread and
		/// then the hue. For example (1, 0.5, 0) has red as max and a spread of 1, giving hue
		/// 0.5·60/360 ≈ 0.083 with saturation 1 and value 1.
		/// </summary>
		private static void ColorToHSV(float red, float green, float blue, out float hue, out float saturation, out float value)
		{
		    double num;
			double hueVal;

			double r = (double)red;
			double g = (double)green;
			double b = (double)blue;

			double min = Math.Min(Math.Min(r, g), b);
			double max = Math.Max(Math.Max(r, g), b);
			double num2 = max;
			num = max - min;
			// Black or any gray has no defined hue; both hue and saturation are reported as 0.
			if (max == 0.0 || num == 0.0)
			{
				hueVal = 0.0;
				num = 0.0;
			}
			else
			{
				hueVal = num / max;
				// The channel that holds the max picks the 120° band, and the difference of the
				// other two gives the offset within it, in sixths of a turn.
				if (r == max)
				{
					num = (g - b) / num;
				}
				else
				{
					if (g == max)
					{
						num = 2.0 + (b - r) / num;
					}
					else
					{
						num = 4.0 + (r - g) / num;
					}
				}
			}
			// Sixths are turned into degrees, negatives from the red band are wrapped, and the
			// result is scaled back to 0..1.
			num *= 60.0;
			if (num < 0.0)
			{
				num += 360.0;
			}
			num /= 360.0;
			hue = (float)num;
			saturation = (float)hueVal;
			value = (float)num2;
		}
	}
}
