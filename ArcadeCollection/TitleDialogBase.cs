namespace Tellenex.ArcadeCollection
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	/// <summary>
	/// By default, Available is true and ActionInProgress is false. This base never holds a release
	/// open; subclasses override these to animate one.
	/// </summary>
	public class TitleDialogBase : TimedDialog
	{
		/// <summary>
		/// Publically available flag to indicate whether a release, which can take a few updates,
		/// is in the process of completion. When it returns false, the release will be closed, giving
		/// it long enough to animate, etc.
		/// </summary>
		public virtual bool Available { get { return true; } }

		/// <summary>
		/// Yet another one of these. A property that tells the calling scene whether it's frozen
		/// during a release, so that the dialog can 'catch up' on its release animation, or
		/// where it is in the release process, in the event of a normal paced update. Used by
		/// scene code when setting update time and frame rate parameters.
		/// </summary>
		public virtual bool ActionInProgress { get { return false; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="TitleDialogBase"/> class.
		/// </summary>
		/// <param name="Owner">The owner.</param>
		/// <param name="CloseAction">The close action.</param>
		/// <param name="UpdatesUntilDeactivated">The updates until deactivated.</param>
		public TitleDialogBase(
			Scene Owner,
			Dialog.CloseHandler CloseAction,
			int UpdatesUntilDeactivated)
			: base(Owner, CloseAction, UpdatesUntilDeactivated)
		{
		}

		/// <summary>
		/// Base initializer where we don't have to worry about the optional
		/// image type setting.
		/// </summary>
		/// <param name="Font">The font.</param>
		public virtual void Initialize(SpriteFont Font)
		{
		}

		/// <summary>
		/// Called by the main title scene to update any internal state based on whether
		/// or not the release button is currently pressed.
		/// </summary>
		/// <param name="CreditAdded">if set to <c>true</c> [credit added].</param>
		public virtual void Update(bool CreditAdded)
		{
			// The base ignores CreditAdded and only advances the timed countdown. Overrides should
			// still call this so the dialog deactivates after its set number of updates.
			base.Update();
		}
	}
}
