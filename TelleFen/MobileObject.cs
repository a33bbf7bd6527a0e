using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    /// <summary>
    /// An object that knows how to update its position using a velocity.
    /// </summary>
    public class MobileObject : CollidableObject
    {
        #region Attributes ======================================
        public Vector2 Velocity;
        public float Spin;
        public float ScaleDelta;
        public bool Active;
        #endregion

        #region Methods =========================================

        /// <summary>
        /// Required Initialisations.
        /// </summary>
        /// <param name="Owner">The state acting as this object's parent.</param>
        public MobileObject(Scene Owner) : this(Owner, "", "")
        {}

        /// <summary>
        /// Initialise for naming and collection purposes.
        /// </summary>
        /// <param name="Owner">The state acting as this object's parent.</param>
        /// <param name="ObjectName">The instance name of this object.</param>
        /// <param name="CollectionName">The collection this object belongs to.</param>
        public MobileObject(Scene Owner, string ObjectName, string CollectionName) : base(Owner, ObjectName, CollectionName)
        {
            // Initializations
            Velocity = Vector2.Zero;
            Spin = 0f;
            // ScaleDelta multiplies Scale on every update, so 1 leaves the size unchanged; 0 would
            // collapse the object to nothing on its first active update.
            ScaleDelta = 1f;
            Active = false;
        }

        /// <summary>
        /// Update the object's position.
        /// </summary>
        public virtual void Update()
        {
            // Inactive objects keep their position, rotation and scale unchanged.
            if (Active)
            {
                // Velocity is applied per call rather than per second, so (2, 0) moves 120 units
                // over 60 updates.
                Position += Velocity;
                Rotation += Spin;
                // The scaling compounds, so a ScaleDelta of 1.1 gives 1.1 × 1.1 × 1.1 = 1.331
                // times the size after three updates.
                Scale *= ScaleDelta;
            }
        }

        /// <summary>
        /// Deactivate the object and restore its defaults.
        /// </summary>
        public override void Reset()
        {
            // A reset object stays inactive and will not move until Active is set again.
            Active = false;
            base.Reset();
        }

        /// <summary>
        /// Recollect information about the Velocity and Spin variables prior to
        /// reactivation.
        /// </summary>
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();
            // These keys must match the names and types read back in RecoverFromRestore.
            base.AddStoredSetting("LPM_XVel", Velocity.X);
            base.AddStoredSetting("LPM_YVel", Velocity.Y);
            base.AddStoredSetting("LPM_Spin", Spin);
            base.AddStoredSetting("LPM_Scale", ScaleDelta);
            base.AddStoredSetting("LPM_Active", Active);
        }

        /// <summary>
        /// Reassign information about the Velocity and Spin variables following
        /// reactivation.
        /// </summary>
        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();
            // Each read must use the key and type written in PrepareForStorage.
            Velocity.X = base.GetStoredSetting<float>("LPM_XVel");
            Velocity.Y = base.GetStoredSetting<float>("LPM_YVel");
            Spin = base.GetStoredSetting<float>("LPM_Spin");
            ScaleDelta = base.GetStoredSetting<float>("LPM_Scale");
            Active = base.GetStoredSetting<bool>("LPM_Active");
        }

        /// <summary>
        /// Update a given list, or possibly subset, of objects.
        /// </summary>
        /// <param name="ListToUpdate">The list of objects to update.</param>
        public static void UpdateList(MobileObject[] ListToUpdate)
        {
            // Required construction variables
            int ObjectReference, TotalObjects = ListToUpdate.Length;

            // For all objects in the list
            for (ObjectReference = 0; ObjectReference < TotalObjects; ObjectReference++)
                ListToUpdate[ObjectReference].Update();
        }
        #endregion
    }
}
