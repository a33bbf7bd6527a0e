/*
 * Builds and drives the controls options dialog, where the player picks a right- or left-handed
 * virtual stick or tilt control and, for tilt, sets the centre point and sensitivity. Initialize
 * must run before Activate, because later steps look captions, buttons and images up by the keys
 * it registers. Config must be set before Activate or any button touch. Activate sets fades at
 * once to match the stored control method and starts the accelerometer. HandleButtonTouch animates
 * the same layout when the player changes it and writes each choice back to Config, and Deactivate
 * stops the accelerometer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
	public class ControlOptionsDialog : OptionsDialogBase
	{
		// For any text entries in this list, the first parameter must be the short name, 
		// followed by the title, subsequent lines are information, all separated by commas... 
		// e.g. "QuickStuff,Here's Quick Stuff,This is the first part,and this is the second"
		private const string RightStickInfo = "RightStick,Right Handed Virtual Stick,Slide white button to move,tap red button to fire";
		private const string LeftStickInfo = "LeftStick,Left Handed Virtual Stick,Slide white button to move,tap red button to fire";
		private const string TiltInfo = "Tilt,Tilt and Tap,Tilt phone to move,tap on screen to fire";
		/// <summary>
		/// Each entry is split on commas, and its short name prefixes every caption key built from
		/// it, so Activate and HandleButtonTouch can show a method's captions by matching that
		/// prefix.
		/// </summary>
		private List<string> _ControllerInfo;

		/// <summary>
		/// Indexes into a split entry: 0 is the short name, 1 the title, and 2 onward the
		/// information lines.
		/// </summary>
		private const int NameSplit = 0;
		private const int TitleSplit = 1;
		private const int InfoSplit = 2;

		/// <summary>
		/// SetSensitivity clamps Config.AccelerometerSensitivity to these bounds, and the minimum
		/// is the level at which the first tilt meter segment lights.
		/// </summary>
		public const float MinimumTiltSensitivity = 30f;
		public const float MaximumTiltSensitivity = 70f;

		/// <summary>
		/// Items shown only while tilt control is selected, faded together as one group.
		/// </summary>
		private List<DialogItem> _TiltSettingsGroup;
		private AccelerometerCalibrator _Calibrator;

		public Configuration Config { get; set; }

		public ControlOptionsDialog(Scene Owner, CloseHandler CloseAction) : base(Owner, CloseAction)
		{
			_ControllerInfo = new List<string>() { RightStickInfo, LeftStickInfo, TiltInfo };
			_TiltSettingsGroup = new List<DialogItem>();
			_Calibrator = new AccelerometerCalibrator(Owner);
		}

		public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font)
		{
			base.Initialize(Background, Font, "Controls");

			AddCaption("TypeLabel", Font, "Controls:", new Vector2(25f, 240f), Color.White, 1f, 0.5f, DialogText.Alignment.Left, true);

			string name;

			foreach (string controller in _ControllerInfo)
			{
				// Caption keys are the short name plus "Label", or plus "Info" and the line index,
				// such as "TiltLabel" and "TiltInfo2".
				name = controller.Split(',')[NameSplit];

				AddCaption(name + "Label", Font, controller.Split(',')[TitleSplit], new Vector2(Constants.ScreenWidth / 2f, 240f), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, false);

				if (controller.Split(',').Length > InfoSplit)
				{
					// Information lines start at index 2, so y is 360 + i * 20 and the first two
					// lines sit at 400 and 420.
					for (int i = InfoSplit; i < controller.Split(',').Length; i++)
					{
						AddCaption(name + "Info" + i, Font, controller.Split(',')[i], new Vector2(Constants.ScreenWidth / 2f, 360f + (i * 20)), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, false);
					}
				}
			}

			// Button keys are the short name plus "Button", which Activate and HandleButtonTouch
			// rebuild from the selected method's name.
			AddButton("RightStickButton", HandleButtonTouch, ButtonSource, Color.White, Font, new string[] { "V-Stick", "Right" }, Color.Black, new Vector2(25f, 300f), 0.5f, false);
			AddButton("LeftStickButton", HandleButtonTouch, ButtonSource, Color.White, Font, new string[] { "V-Stick", "Left" }, Color.Black, new Vector2((Constants.ScreenWidth - 120) / 2f, 300f), 0.5f, false);
			AddButton("TiltButton", HandleButtonTouch, ButtonSource, Color.White, Font, new string[] { "Tilt &", "Tap" }, Color.Black, new Vector2(Constants.ScreenWidth - 145f, 300f), 0.5f, false);

			AddCaption("TiltSettingsTitle", Font, "Tilt & Touch Settings", new Vector2(Constants.ScreenWidth / 2f, 525f), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, false);
			_TiltSettingsGroup.Add(Captions["TiltSettingsTitle"]);
			AddButton("TiltCenterButton", HandleButtonTouch, ButtonSource, Color.White, Font, new string[] { "Set", "Centre" }, Color.Black, new Vector2(25f, 560f), 0.5f, false);
			_TiltSettingsGroup.Add(Buttons["TiltCenterButton"]);

			_Calibrator.Initialize(new Vector2(Constants.ScreenWidth - 85, 600), "LACC_CalibrationRing", "LACC_CalibrationDot", 5);
			AddCaption("TiltCentre1", Font, "Touch to set", new Vector2(25f + ButtonSource.Width + 15f, 575f), Color.White, 1f, 0.5f, DialogText.Alignment.Left, false);
			_TiltSettingsGroup.Add(Captions["TiltCentre1"]);
			AddCaption("TiltCentre2", Font, "centre point", new Vector2(25f + ButtonSource.Width + 15f, 595f), Color.White, 1f, 0.5f, DialogText.Alignment.Left, false);
			_TiltSettingsGroup.Add(Captions["TiltCentre2"]);

			AddCaption("TiltSensitivityTitle", Font, "Tilt Sensitivity", new Vector2(Constants.ScreenWidth / 2f, 660f), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, false);
			_TiltSettingsGroup.Add(Captions["TiltSensitivityTitle"]);
			AddButton("TiltLessButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Less", Color.Black, new Vector2(25f, 690f), 0.5f, false);
			_TiltSettingsGroup.Add(Buttons["TiltLessButton"]);
			AddButton("TiltMoreButton", HandleButtonTouch, ButtonSource, Color.White, Font, "More", Color.Black, new Vector2(Constants.ScreenWidth - 145f, 690f), 0.5f, false);
			_TiltSettingsGroup.Add(Buttons["TiltMoreButton"]);

			// Nine meter segments 11 pixels wide are placed 13 pixels apart, which leaves a 2
			// pixel gap between them.
			for (int i = 0; i <= 8; i++)
			{
				AddImage("TiltMeter" + i, TextureHandler.WhitePixel, new Vector2(156 + (i * 13), 720), Color.White, 0.5f, TextureHandler.WhitePixel.Bounds, new Point(11, 30), false);
				_TiltSettingsGroup.Add(Images["TiltMeter" + i]);
			}
		}

		public override void Update()
		{
			// The calibrator is not in the tilt group, so it takes its fade from the Set Centre
			// button, scaled by the master fade, and appears with that group.
			_Calibrator.SetFade(Buttons["TiltCenterButton"].Fade * _MasterFade);

			_Calibrator.Update();

			// Calibration runs only while Set Centre is held, and because this is set after
			// Update, a change takes effect on the next update.
			_Calibrator.Calibrating = Buttons["TiltCenterButton"].Held;

			base.Update();
		}

		protected override void  DrawAdditionalContent()
		{
			// The calibrator gets its own sprite batch, begun and ended here before the base
			// content draws.
			_Owner.SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

			_Calibrator.Draw();

			_Owner.SpriteRenderer.End();

			base.DrawAdditionalContent();
		}

		// CONTROL
		public override void Activate()
		{
			// If the name stays empty, no button is marked and no method captions are shown.
			string controllerName = "";

			base.Activate();

			// Fades are set directly, without animation, so the dialog opens already in its final
			// state. Captions whose keys start with "SYS_" are left alone.
			foreach (KeyValuePair<string, DialogText> caption in Captions)
			{
				if (!caption.Key.StartsWith("SYS_"))
					caption.Value.Fade = 0f;
			}

			Buttons["LeftStickButton"].Fade = 1f;
			Buttons["RightStickButton"].Fade = 1f;
			Buttons["TiltButton"].Fade = 1f;

			for (int i = 0; i < _TiltSettingsGroup.Count; i++)
			 _TiltSettingsGroup[i].Fade = 0f;

			_Calibrator.SetFade(0f);

			switch (Config.ControlMethod)
			{
				case Controller.Method.RightHandVirtualStick:
					controllerName = "RightStick";
					break;
				case Controller.Method.LeftHandVirtualStick:
					controllerName = "LeftStick";
					break;
				case Controller.Method.Accelerometer:
					controllerName = "Tilt";
					_Calibrator.SetFade(1f);
					for (int i = 0; i < _TiltSettingsGroup.Count; i++)
						_TiltSettingsGroup[i].Fade = 1f;

					// Segment i stays lit unless MinimumTiltSensitivity + i * TiltSensitivityStep
					// exceeds the sensitivity. With a positive step and a sensitivity of 30, only
					// segment 0 stays lit.
					for (int i = 0; i <= 8; i++)
					{
						if (((i * Controller.TiltSensitivityStep) + ControlOptionsDialog.MinimumTiltSensitivity) > Config.AccelerometerSensitivity)
							Images["TiltMeter" + i].Fade = 0.5f;
					}
					break;
			}

			if (!string.IsNullOrEmpty(controllerName))
			{
				// The selected method's button is half faded, and the prefix match shows that
				// method's captions, which for "Tilt" include the tilt settings captions.
				Buttons[controllerName + "Button"].Fade = 0.5f;

				foreach (KeyValuePair<string, DialogText> caption in Captions)
				{
					if (caption.Key.StartsWith(controllerName))
						caption.Value.Fade = 1f;
				}
			}

			// The input handler gets the stored sensitivity and zero point before the
			// accelerometer starts, and the accelerometer runs until Deactivate.
			_Owner.Input.TiltSensitivity = Config.AccelerometerSensitivity;
			_Owner.Input.CalibrateAccelerometer(Config.AccelerometerZeroPoint);
			_Owner.Input.StartAccelerometer();
		}

		public override void Deactivate(string Caption)
		{
			_Owner.Input.StopAccelerometer();

			base.Deactivate(Caption);
		}

		protected override void HandleButtonTouch(string ButtonPressed)
		{
			string controllerName = "";

			// The cases match the button label lines joined by a space. Only the three method
			// buttons clear the layout; the tilt setting buttons leave it as it is.
			if (ButtonPressed == "V-Stick Right" || ButtonPressed == "V-Stick Left" || ButtonPressed == "Tilt & Tap")
			{
				foreach (KeyValuePair<string, DialogText> caption in Captions)
				{
					if (!caption.Key.StartsWith("SYS_"))
						caption.Value.Hide(0.1f);
				}
					
				Buttons["LeftStickButton"].Show(0.1f);
				Buttons["RightStickButton"].Show(0.1f);
				Buttons["TiltButton"].Show(0.1f);

				for (int i = 0; i < _TiltSettingsGroup.Count; i++)
				 _TiltSettingsGroup[i].Hide(0.1f);
			}

			switch (ButtonPressed)
			{
				case "V-Stick Right":
					Config.ControlMethod = Controller.Method.RightHandVirtualStick;
					controllerName = "RightStick";
					break;
				case "V-Stick Left":
					Config.ControlMethod = Controller.Method.LeftHandVirtualStick;
					controllerName = "LeftStick";
					break;
				case "Tilt & Tap":
					Config.ControlMethod = Controller.Method.Accelerometer;
					controllerName = "Tilt";
					for (int i = 0; i < _TiltSettingsGroup.Count; i++)
						_TiltSettingsGroup[i].Show(0.1f);

					UpdateSensitivityMeter();

					// A negative X zero point is read as never calibrated, so the current reading
					// becomes the centre.
					if (Config.AccelerometerZeroPoint.X < 0)
						_Owner.Input.CalibrateAccelerometer();
					break;
				case "Set Centre":
					// The new centre is read back from the input handler and kept in Config.
					_Owner.Input.CalibrateAccelerometer();
					Config.AccelerometerZeroPoint = _Owner.Input.TiltZeroPoint;
					break;
				case "More":
					SetSensitivity(1);
					break;
				case "Less":
					SetSensitivity(-1);
					break;
			}

			if (!string.IsNullOrEmpty(controllerName))
			{
				// Dim marks the chosen method's button, in place of the half fade Activate uses.
				Buttons[controllerName + "Button"].Dim(0.1f);

				foreach (KeyValuePair<string, DialogText> caption in Captions)
				{
					if (caption.Key.StartsWith(controllerName))
						caption.Value.Show(0.1f);
				}
			}
		}

		/// <summary>
		/// Animated version of the meter rule in Activate: segments above the sensitivity are
		/// dimmed and the rest are shown.
		/// </summary>
		private void UpdateSensitivityMeter()
		{
			for (int i = 0; i <= 8; i++)
			{
				if (((i * Controller.TiltSensitivityStep) + ControlOptionsDialog.MinimumTiltSensitivity) > Config.AccelerometerSensitivity)
					Images["TiltMeter" + i].Dim(0.1f);
				else
					Images["TiltMeter" + i].Show(0.1f);
			}
		}

		private void SetSensitivity(int Delta)
		{
			float previousMod = Config.AccelerometerSensitivity;
			// Moves one step and clamps to 30..70, so More at 70 leaves the value unchanged.
			Config.AccelerometerSensitivity = MathHelper.Clamp(Config.AccelerometerSensitivity + (Delta * Controller.TiltSensitivityStep), MinimumTiltSensitivity, MaximumTiltSensitivity);
			// The zero point scales by new over old sensitivity, so it keeps its proportion. Going
			// from 40 to 50 multiplies it by 1.25.
			Config.AccelerometerZeroPoint = (Config.AccelerometerZeroPoint / previousMod) * Config.AccelerometerSensitivity;

			UpdateSensitivityMeter();
		}
	}
}
