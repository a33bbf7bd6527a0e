namespace Tellenex.ArcadeCollection
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	/// <summary>
	/// Shows a dot inside a ring that follows device tilt. The dot is clamped so its centre never
	/// sits more than MaxRadiusOffset pixels from the ring centre.
	/// </summary>
	public class AccelerometerCalibrator
	{
		/// <summary>
		/// (V Small) radius of the offset, used to keep the 
		/// dot within the ring. 24^2 sure is a common enough number for gaming. 
		/// </summary>
		private const float MaxRadiusOffset = 24.0f;

		/// <summary>
		/// Scene within which the calibrator will exist.
		/// </summary>
		private Scene _Owner;

		/// <summary>
		/// Calibration ring.
		/// </summary>
		private DrawableObject _Ring;

		/// <summary>
		/// Calibration dot, which is what the user will 'see' as
		/// they turn the phone to calibrate it.
		/// </summary>
		private DrawableObject _Dot;

		/// <summary>
		/// Pixels per unit of tilt. A zero step keeps the dot fixed at the ring centre.
		/// </summary>
		private float _StepSize;

		public bool Calibrating { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AccelerometerCalibrator"/> class.
		/// </summary>
		public AccelerometerCalibrator(Scene Owner)
		{
			_Owner = Owner;
			_Ring = new DrawableObject(Owner);
			_Dot = new DrawableObject(Owner);
		}

		/// <summary>
		/// Initializes the specified location.
		/// </summary>
		/// <param name="Location">The location for the centre of the ring.</param>
		/// <param name="RingTexture">The ring texture.</param>
		/// <param name="DotTexture">The dot texture.</param>
		/// <param name="Step">Size of the step in pixels, converting from an accelerometer 
		/// measurement which is recording drag, which is in units per second squared, so a
		/// dividing step is useful in adjusting step size in pixels - keep within SD screen, but
		/// also so that it doesn't move as quickly as on these SD setups it might have done.
		/// </param>
		public void Initialize(
			Vector2 Location,
			string RingTexture,
			string DotTexture,
			float Step)
		{
			// Save the step size
			_StepSize = Step;

			_Ring.SetTexture(RingTexture, 0);

			_Ring.Position = Location;
			_Ring.Depth = 0.5f;
			_Ring.Visible = true;

			_Dot.SetTexture(DotTexture, 0);

			// The dot starts at the ring centre until the first Update.
			_Dot.Position = Location;
			_Dot.Depth = 0.5f;
			_Dot.Visible = true;
		}

		/// <summary>
		/// Updates the positions of the ring and dot
		/// </summary>
		public void Update()
		{
			// We don't worry about X - as Y position of the dot, and Z Axis of the 
			// device are two axes that are normal to one another.
			Vector2 delta = new Vector2(_Owner.Input.TiltData.X, -_Owner.Input.TiltData.Y) * _StepSize;

			// Keep that dot within the ring 
			if (delta.LengthSquared() > MaxRadiusOffset * MaxRadiusOffset)
			{
				// Squared lengths are compared to avoid a square root. This branch only runs when
				// delta is longer than 24, so Normalize never sees a zero vector. For example,
				// delta (30, 40) has length 50 and is clamped to (14.4, 19.2).
				_Dot.Position = _Ring.Position + (Vector2.Normalize(delta) * MaxRadiusOffset);
			}
			else
			{
				_Dot.Position = _Ring.Position + delta;
			}
		}

		/// <summary>
		/// Draw the ring and new dot position.
		/// </summary>
		public void Draw()
		{
			_Ring.Draw(0);
			_Dot.Draw(0);
		}

		/// <summary>
		/// Fade ring and dot in and out.
		/// </summary>
		/// <param name="Fade">The fade.</param>
		public void SetFade(float Fade)
		{
			_Ring.Fade = Color.White * Fade;

			// Calibrating only changes the dot's colour here. Fade scales every channel, including
			// alpha, so 0.5 gives a half-faded dot.
			if (Calibrating)
			{
				_Dot.Fade = Color.Red * Fade;
			}
			else
			{
				_Dot.Fade = Color.White * Fade;
			}
		}
	}
}
