using System;
using Microsoft.Xna.Framework;

namespace TelleFen
{
    /// <summary>
    /// Base Class for creating sprite-based objects that can interact
    /// </summary>
    public class CollidableObject : DrawableObject
    {
        #region Constants

        /// <summary>
        /// None means the object never collides.
        /// </summary>
        public enum Shape
        {
            None,
            Circle,
            Rectangle
        }

        #endregion

        #region Fields

        protected float _CollisionRadius;
        protected Rectangle _CollisionArea;

        Shape _Shape;

        #endregion

        #region Readonly Fields

        /// <summary>
        /// Keeps Width and Height from the last SetCollisionArea. CollisionArea rewrites only X and
        /// Y on each read.
        /// </summary>
        Rectangle _PositionedCollisionArea;
        
        #endregion

        #region Properties
        /// <summary>
        /// Returns this Collidable's Collision Radius Squared
        /// </summary>
        public float CollisionRadiusSquared
        {
            get
            {
                return _CollisionRadius * _CollisionRadius;
            }
        }
        /// <summary>
        /// Returns this Collidable's Collision Radius
        /// </summary>
        public float CollisionRadius
        {
            get
            {
                return _CollisionRadius;
            }
        }
        /// <summary>
        /// Returns whether this Collidable is active and can currently collide with others
        /// </summary>
        public bool Collidable
        {
            // Hidden objects never collide, whatever their shape.
            get { return (_Shape != Shape.None) && (Visible); }
        }
        /// <summary>
        /// Gets the shape used for collision detection. Can be changed with SetCollisionRadius() or SetCollisionArea().
        /// </summary>
        public Shape CollisionShape
        {
            get { return _Shape; }
        }
        /// <summary>
        /// Returns the Collision Bounds  of this Collidable, taking into consideration its position on-screen
        /// </summary>
        public Rectangle CollisionArea
        {
            get
            {
                // The stored X/Y act as an offset from Position, and the rectangle is centred on
                // that point. Position (100,50) with area (0,0,20,10) gives (90,45,20,10),
                // truncated to int.
                _PositionedCollisionArea.X = (int)(Position.X + _CollisionArea.X - (_CollisionArea.Width / 2f));
                _PositionedCollisionArea.Y = (int)(Position.Y + _CollisionArea.Y - (_CollisionArea.Height / 2f));

                return _PositionedCollisionArea;
            }
        }
        #endregion

        #region Constructors
        public CollidableObject(Scene Owner)
            : this(Owner, "", "")
        {
        }
        public CollidableObject(Scene Owner, string ObjectName, string CollectionName)
            : base(Owner, ObjectName, CollectionName)
        {
            _CollisionRadius = 0f;
            _CollisionArea = Rectangle.Empty;
            _PositionedCollisionArea = Rectangle.Empty;
            _Shape = Shape.None;
        }
        #endregion

        #region Methods

        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            AddStoredSetting("LPC_Shape", (int)CollisionShape);
            // The else branch also runs for None and stores the empty area.
            if (_Shape == Shape.Circle)
                AddStoredSetting("LPC_Radius", _CollisionRadius);
            else
            {
                AddStoredSetting("LPC_Left", _CollisionArea.X);
                AddStoredSetting("LPC_Top", _CollisionArea.Y);
                AddStoredSetting("LPC_Width", _CollisionArea.Width);
                AddStoredSetting("LPC_Height", _CollisionArea.Height);
            }
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            // A stored None leaves the current shape untouched.
            if (GetStoredSetting<int>("LPC_Shape") == (int)Shape.Circle)
                SetCollisionRadius(GetStoredSetting<float>("LPC_Radius"));
            else if (GetStoredSetting<int>("LPC_Shape") == (int)Shape.Rectangle)
                SetCollisionArea(new Rectangle(GetStoredSetting<int>("LPC_Left"), GetStoredSetting<int>("LPC_Top"), GetStoredSetting<int>("LPC_Width"), GetStoredSetting<int>("LPC_Height")));
        }

        /// <summary>
        /// Sets the collision to a circle, using the specified value as the Radius
        /// </summary>
        public void SetCollisionRadius(float Radius)
        {
            _CollisionRadius = Radius;
            // A zero or negative radius disables collision.
            if (Radius > 0)
                _Shape = Shape.Circle;
            else
                _Shape = Shape.None;
        }
        /// <summary>
        /// Sets the collision to a defined area, using the specified value
        /// </summary>
        public void SetCollisionArea(Rectangle Limits)
        {
            _CollisionArea = Limits;
            _PositionedCollisionArea = Limits;
            // Only exactly Rectangle.Empty disables collision. A zero-size rectangle at a non-zero
            // offset still counts as a rectangle.
            if (Limits != Rectangle.Empty)
                _Shape = Shape.Rectangle;
            else
                _Shape = Shape.None;
        }
        /// <summary>
        /// Calculates if this object is touching the other.
        /// </summary>
        public virtual CollidableObject CheckCollision(CollidableObject CheckAgainst)
        {
            // Also stops an object from colliding with itself.
            if ((Collidable) && (CheckAgainst.Collidable) && (CheckAgainst != this))
            {
                if (CollisionShape == Shape.Circle)
                {
                    if (CheckAgainst.CollisionShape == Shape.Circle)
                    {
                        // Squared distance against the squared sum of radii. Exactly touching
                        // circles do not count as a hit.
                        if (Vector2.DistanceSquared(Position, CheckAgainst.Position) < (CollisionRadius + CheckAgainst.CollisionRadius) * (CollisionRadius + CheckAgainst.CollisionRadius))
                            return CheckAgainst;
                    }
                    else if (CheckCircleToRectangle(Position, CollisionRadiusSquared, CheckAgainst.CollisionArea))
                        return CheckAgainst;
                }
                else
                {
                    if (CheckAgainst.CollisionShape == Shape.Circle)
                    {
                        if (CheckCircleToRectangle(CheckAgainst.Position, CheckAgainst.CollisionRadiusSquared, CollisionArea))
                            return CheckAgainst;
                    }
                    else if (CollisionArea.Intersects(CheckAgainst.CollisionArea))
                        return CheckAgainst;
                }
            }

            return null;
        }
        /// <summary>
        /// Checks to see if both this and the parameter object are colliding with each other. If so, it calls HandleImpact on both.
        /// </summary>
        public virtual CollidableObject HandleCollision(CollidableObject CheckAgainst)
        {
            if (CheckCollision(CheckAgainst) != null)
            {
                // Both sides are notified, this object first.
                HandleImpact(CheckAgainst);
                CheckAgainst.HandleImpact(this);
                return CheckAgainst;
            }
            return null;
        }
        /// <summary>
        /// Calculates if this touched anything in the CheckAgainstList.
        /// </summary>
        public virtual CollidableObject CheckCollision(CollidableObject[] CheckAgainstList)
        {
            CollidableObject collidedWith = null;

            // Stops at the first hit, so array order decides which object is returned.
            for (int i = 0; i < CheckAgainstList.Length; i++)
            {
                collidedWith = CheckCollision(CheckAgainstList[i]);
                if (collidedWith != null)
                    break;
            }

            return collidedWith;
        }
        /// <summary>
        /// Checks if this is colliding with the CheckAgainstList, and if so, calls HandleImpact for this and whichever they hit.
        /// </summary>
        public virtual CollidableObject HandleCollision(CollidableObject[] CheckAgainstList)
        {
            CollidableObject collidedWith = null;

            // Every object hit is notified. This object handles only the first hit, once, after
            // the loop.
            for (int i = 0; i < CheckAgainstList.Length; i++)
            {
                if (CheckCollision(CheckAgainstList[i]) != null)
                {
                    if (collidedWith == null)
                        collidedWith = CheckAgainstList[i];
                    CheckAgainstList[i].HandleImpact(this);
                }
            }
            if (collidedWith != null)
                HandleImpact(collidedWith);

            return collidedWith;
        }
        /// <summary>
        /// Handles collided impact with the defined Collidable object.
        /// </summary>
        public virtual void HandleImpact(CollidableObject ImpactedObject)
        {
        }

        #endregion

        #region Support Methods
        CollidableObject CheckCircleToCircle(CollidableObject CheckAgainst)
        {
            if (Vector2.DistanceSquared(Position, CheckAgainst.Position) < (CollisionRadius + CheckAgainst.CollisionRadius) * (CollisionRadius + CheckAgainst.CollisionRadius))
                return CheckAgainst;

            return null;
        }

        bool CheckCircleToRectangle(Vector2 Location, float RadiusSquared, Rectangle Area)
        {
            // Clamping the centre into the rectangle gives its nearest point. A centre inside the
            // rectangle gives distance 0, so any positive radius hits.
            Vector2 rectPoint = new Vector2(MathHelper.Clamp(Location.X, Area.X, Area.X + Area.Width), MathHelper.Clamp(Location.Y, Area.Y, Area.Y + Area.Height));
            return (Vector2.DistanceSquared(Location, rectPoint) < RadiusSquared);
        }
        #endregion
    }
}
