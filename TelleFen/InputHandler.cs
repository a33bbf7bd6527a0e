using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace TelleFen
{
    /// <summary>
    /// Prepares and packages touch gestures in a convenient format for game component utilization.
    /// </summary>
    public class InputHandler : GameComponent
    {
        #region Constants ==============================================
        /// <summary>
        /// Size of the touch location array. TouchLocation accepts indexes 0 to MaxTouchesToTrack -
        /// 1.
        /// </summary>
        public const int MaxTouchesToTrack = 2; // Track up to 2 touches
        #endregion

        #region Attributes ============================================
        private Vector2 _Origin; // The coordinates of this component's host screen

        // Gesture Recognition: Resets/constructs at start of each Update method call
        private bool _Tapped = false;
        private bool _DoubleTapped = false;
        private bool _Held = false;
        private Vector2 _TapTarget = Vector2.Zero;
        private bool _Flicked = false;
        private bool _Dragged = false;
        private Vector2 _StartPoint = Vector2.Zero;
        private Vector2 _Delta = Vector2.Zero;

        // Direct Touch Acquisition Tracking Array - Builds every Update method call
        Vector2[] _TouchLocation;

        // Accelerometer input data
        private Accelerometer _Accelerometer;
        /// <summary>
        /// True only after Accelerometer.Start succeeded. Until then TiltData reads as zero.
        /// </summary>
        private bool _AccelerometerReady = false;
        private Vector3 _RawTiltData = Vector3.Zero;
        private Vector3 _TiltData = Vector3.Zero;
        /// <summary>
        /// Subtracted from each raw reading before scaling. For example, raw (0.2, -0.5, -0.8) with
        /// zero point (0, -0.5, -0.8) and sensitivity 10 gives TiltData (2, 0, 0).
        /// </summary>
        private Vector3 _TiltZeroPoint = Vector3.Zero;
        /// <summary>
        /// With the default of 0, every reading scales to zero tilt until a sensitivity is set.
        /// </summary>
        private float _TiltSensitivity = 0;
        #endregion

        #region Properties ============================================
        // Touch gesture values
        public bool Tapped { get { return _Tapped; } }
        public bool DoubleTapped { get { return _DoubleTapped; } }
        public bool Held { get { return _Held; } }
        public bool Flicked { get { return _Flicked; } }
        public bool Dragged { get { return _Dragged; } }

        public Vector2 TapTarget { get { return _TapTarget; } }
        public Vector2 DragFlickStartPoint { get { return _StartPoint; } }
        public Vector2 DragFlickDelta { get { return _Delta; } }

        // Touch tracking values
        public bool TouchRegistered { get { return !float.IsNegativeInfinity(_TouchLocation[0].X); } }
        /// <summary>
        /// An index out of range returns Utility.NegativeUnit rather than throwing.
        /// </summary>
        public Vector2 TouchLocation(int Index) 
        { 
            // Return the tracked location.
            if (Index > -1 && Index < MaxTouchesToTrack) return _TouchLocation[Index];
            else return Utility.NegativeUnit;
        }

        /// <summary>
        /// Return the state of the phone's back button.
        /// </summary>
        public bool BackButtonTapped { 
            get {
            // Collect the state of the first gamepad port (it's the only one connected)
            GamePadState MyControlAccess = GamePad.GetState(PlayerIndex.One);
            // The owning Game must be a GameWrapper, since the cast throws otherwise. Either the
            // real Back button or one pressed through GameWrapper counts.
            if (MyControlAccess.Buttons.Back == ButtonState.Pressed || ((GameWrapper)Game).BackTapped) return true;
            return false;
           } 
        }

        /// <summary>
        /// Enable or disable gesture reporting.
        /// </summary>
        public GestureType AllowedGestures { set { TouchPanel.EnabledGestures = value; } }

        /// <summary>
        /// The recognition coordinates of the game component that owns this input handler.
        /// </summary>
        public Vector2 Origin { set { _Origin = value; } }

        // Accelerometer tilt inputs
        public Vector3 TiltZeroPoint { get { return _TiltZeroPoint; } }
        /// <summary>
        /// Applies from the next sensor reading; the current TiltData isn't rescaled.
        /// </summary>
        public float TiltSensitivity { set { _TiltSensitivity = value; } }
        public bool TiltControlAvailable { get { return _AccelerometerReady; } }
        public Vector3 TiltData {
            get { 
                // Locked because UpdateTiltData writes these fields from the sensor's thread.
                lock (this) {
                    if (_AccelerometerReady) return _TiltData; 
                    else return Vector3.Zero;
                }
            }
        }
        #endregion

        #region Methods ===============================================
        /// <summary>
        /// Prepare for operation.
        /// </summary>
        public InputHandler(Game Owner)
            : base(Owner)
        {
            _Tapped = false;
            _DoubleTapped = false;
            _Flicked = false;
            _Dragged = false;
            _TapTarget = Vector2.Zero;
            _StartPoint = Vector2.Zero;
            _Delta = Vector2.Zero;
            _Origin = Vector2.Zero;
            // Flick isn't enabled here, so Flicked stays false unless AllowedGestures adds
            // GestureType.Flick.
            TouchPanel.EnabledGestures = GestureType.DoubleTap | GestureType.Hold | GestureType.Tap | GestureType.FreeDrag;

            // Direct-touch acquisition components
            _TouchLocation = new Vector2[MaxTouchesToTrack];
            // Negative infinity marks a slot with no touch.
            for (int t = 0; t < MaxTouchesToTrack; t++)
                _TouchLocation[t] = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

            // Prepare accelerometer access components
            _Accelerometer = new Accelerometer();
            // The handler runs on the sensor's thread, not in the game loop.
            _Accelerometer.ReadingChanged += new System.EventHandler<AccelerometerReadingEventArgs>(UpdateTiltData);
            _AccelerometerReady = false;
            _RawTiltData = Vector3.Zero;
            _TiltData = Vector3.Zero;
            _TiltZeroPoint = Vector3.Zero;
            _TiltSensitivity = 0;
        }

        /// <summary>
        /// Update data acquisition.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Clear the gesture flags from the previous update
            Reset();

            // Resolve gesture data
            while (TouchPanel.IsGestureAvailable)
            {
                // Every queued gesture is read in one update. A later gesture overwrites
                // TapTarget, DragFlickStartPoint and DragFlickDelta.
                GestureSample MyGesture = TouchPanel.ReadGesture(); // Examine next available gesture sample
                // A hold cancels a tap or double tap read earlier in this update, but a tap read
                // after it sets Tapped again.
                if (MyGesture.GestureType == GestureType.Hold)
                {
                    _Tapped = false;
                    _DoubleTapped = false;
                    _Held = true;
                    _TapTarget = MyGesture.Position;
                }
                else if (MyGesture.GestureType == GestureType.Tap)
                {
                    _Tapped = true;
                    _TapTarget = MyGesture.Position;
                }
                else if (MyGesture.GestureType == GestureType.DoubleTap)
                {
                    // A double tap also reports its first tap as a Tap. That tap is cleared here
                    // so it isn't acted on twice.
                    _Tapped = false;
                    _DoubleTapped = true;
                    _TapTarget = MyGesture.Position;
                }
                else if (MyGesture.GestureType == GestureType.FreeDrag)
                {
                    _Tapped = false;
                    _Dragged = true;
                    // Holds the position and delta of this sample only. With several drag samples
                    // in one update the last one wins, and deltas are not summed.
                    _StartPoint = MyGesture.Position;
                    _Delta = MyGesture.Delta;
                }
                else if (MyGesture.GestureType == GestureType.Flick)
                {
                    _Flicked = true;
                    _StartPoint = MyGesture.Position;
                    _Delta = MyGesture.Delta;
                }
            }

            // Resolve common touch location data
            TouchCollection TouchStateCollection = TouchPanel.GetState(); // Retrieve current state
            for (int t = 0; t < MaxTouchesToTrack; t++)
            {
                // Cleared each update, so a released or missing touch leaves its slot at negative
                // infinity. Slots follow the collection's order, not touch ids.
                _TouchLocation[t].X = float.NegativeInfinity;
                _TouchLocation[t].Y = float.NegativeInfinity;
                if (t < TouchStateCollection.Count)
                { // Return position if the state reads "just entered" or "have been held"
                    if (TouchStateCollection[t].State == TouchLocationState.Pressed || TouchStateCollection[t].State == TouchLocationState.Moved)
                        _TouchLocation[t] = TouchStateCollection[t].Position;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Clear gesture duration held variables. Should be done each update.
        /// </summary>
        public void Reset()
        {
            // TapTarget, DragFlickStartPoint and DragFlickDelta are left as they were and keep the
            // last gesture's values.
            _Tapped = false;
            _DoubleTapped = false;
            _Held = false;
            _Flicked = false;
            _Dragged = false;
        }

        /// <summary>
        /// Used to acknowledge touches (pressed increasing only), to avoid the double-activation of slow-updating components.
        /// </summary>
        public void AcknowledgeTap() { _Tapped = false; }
        #endregion

        #region Accelerometer =========================================
        /// <summary>
        /// Prepare accelerometer resources.
        /// </summary>
        public void StartAccelerometer()
        {
            // Assume unavailable until ready
            _AccelerometerReady = false;

            // Attempt to enable
            try
            {
                // Start throws when no sensor can be started, and the catch leaves the ready flag
                // false.
                _Accelerometer.Start();
                _AccelerometerReady = true;
            }
            catch {}
        }

        /// <summary>
        /// Prepare to relinquish accelerometer resources.
        /// </summary>
        public void StopAccelerometer()
        {
            // Attempt to disable
            try
            {
                _Accelerometer.Stop();
                // If Stop throws, the ready flag keeps its value.
                _AccelerometerReady = false;
            }
            catch { }
        }

        /// <summary>
        /// Assign the given tilt data as the "zero" point for measurement.
        /// </summary>
        public void CalibrateAccelerometer() { lock (this) _TiltZeroPoint = _RawTiltData; }

        /// <summary>
        /// Assign the given tilt data as the "zero" point for measurement.
        /// </summary>
        public void CalibrateAccelerometer(Vector3 CalibrationData) { _TiltZeroPoint = CalibrationData; }

        /// <summary>
        /// Retrieve raw tilt data and convert to scaled game data.
        /// </summary>
        void UpdateTiltData(object Sender, AccelerometerReadingEventArgs e)
        {
            // The sensor reports on its own thread: readers take the same lock
            lock (this)
            {
                // Acquire raw X-Y-Z axis tilt data and store in a tilt position data struct
                _RawTiltData.X = (float)e.X;
                _RawTiltData.Y = (float)e.Y;
                _RawTiltData.Z = (float)e.Z;

                // Deduct the zero-point offset and then scale according to sensitivity settings
                _TiltData =  (_RawTiltData - _TiltZeroPoint) * _TiltSensitivity;
            }
        }
        #endregion
    }
}
