using System.Collections.Generic;
using Microsoft.Xna.Framework;

using TelleFen;

// Galaxy Raiders - Controller for Swarmer groups

namespace GalaxyRaiders
{
    /// <summary>
    /// Holds the formation layout (rows of cells, each row with a swarmer type) and the origin that
    /// sweeps the whole formation left and right.
    /// </summary>
    public class SwarmController : StoreableObject
    {
        // For convenience, structures to hold row & cell information for the CellFormation list
        public class SwarmRow
        {
            public int CellCount;
            public int TypeIndex;
            public Vector2 Offset;

            public SwarmRow(int Cells, int Type)
            {
                CellCount = Cells;
                TypeIndex = Type;
                Offset = Vector2.Zero;
            }
        }

        // STYLE: Some necessary magic number centralization...
        const float StepSize = 2;
        /// <summary>
        /// Y of the first row; each row below adds the texture height of every row above plus
        /// RowOffset.
        /// </summary>
        public const float TopOrigin = 100f;
        public const float RowOffset = 16f;
        /// <summary>
        /// Cells sit CellOffset * 5 = 40 pixels apart.
        /// </summary>
        public const float CellOffset = 8f;

        // Frame number used when checking whether or not to release new swarmers during GameplayScene
        public const int PauseBetweenWaves = 60;

        // References
        private RaidersSceneBase _Owner;

        // List of the cells and their types, CellFormation has the positions
        private List<SwarmRow> _CellFormation;

        // For the golf-swing movement - head left, turn, head right, turn, rinse, repeat...
        private Vector2 _Origin;
        /// <summary>
        /// Always +1 or -1; Update only ever negates it.
        /// </summary>
        private int _MovementDirection;
        private float _LongestRowWidth;
        /// <summary>
        /// Public and settable. Update reverses direction when the next step would take either
        /// limit past a screen edge.
        /// </summary>
        public float LeftSideLimit
        {
            get;
            set;
        }

        public float RightSideLimit
        {
            get;
            set;
        }

        public Vector2 Origin
        {
            get { return _Origin; }
        }


        public List<SwarmRow> CellFormation
        {
            get { return _CellFormation; }
        }

        // Basic constructor
        public SwarmController(RaidersSceneBase Owner)
            : base("SwarmController", "Tellenex_Raiders_GameState")
        {
            _Owner = Owner;
            _Origin = new Vector2(0, TopOrigin);
            _MovementDirection = 1;
            _LongestRowWidth = 0f;
            _CellFormation = new List<SwarmRow>();
        }

        // Flight path - just move left and right and then reverse as we hit the screen edges
        public void Update()
        {
            // The test uses the next step's position, so the direction flips first and the origin
            // moves in the new direction in the same update.
            if (LeftSideLimit + (StepSize * _MovementDirection) < 0 || RightSideLimit + (StepSize * _MovementDirection) > Constants.ScreenWidth)
                _MovementDirection *= -1;
            _Origin.X += StepSize * _MovementDirection;
        }

        // Reset nolonger requires reinitializing the container to accommodate differing formation sizes, we just clear what we have
        public void Reset()
        {
            // Clears the layout but keeps the origin and direction; AddRow recentres the origin
            // afterwards.
            _CellFormation.Clear();
            _LongestRowWidth = 0f;
        }

        // Save and recover - store everything bar the drawable elements (we can iterate through those calling their own save/recoverfrom-m-restore)

        // Store all the relevant header/settings
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();
            // The row count is stored first so that restore knows how many R<n>_ keys to read.
            AddStoredSetting("Rows", _CellFormation.Count);
            for (int cntr = 0; cntr < _CellFormation.Count; cntr++)
            {
                AddStoredSetting("R" + cntr + "_Cells", _CellFormation[cntr].CellCount);
                AddStoredSetting("R" + cntr + "_Type", _CellFormation[cntr].TypeIndex);
                AddStoredSetting("R" + cntr + "_XOff", _CellFormation[cntr].Offset.X);
                AddStoredSetting("R" + cntr + "_YOff", _CellFormation[cntr].Offset.Y);
            }
            AddStoredSetting("XPos", _Origin.X);
            AddStoredSetting("YPos", _Origin.Y);
            AddStoredSetting("Drc", _MovementDirection);
        }

        // Recover our settings and rebuild the cell positions
        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();
            _CellFormation.Clear();
            for (int cntr = 0; cntr < GetStoredSetting<int>("Rows"); cntr++)
            {
                // AddRow recomputes the width and limits and recentres X. The origin read after
                // the loop then overrides that recentring, so this order matters.
                AddRow(GetStoredSetting<int>("R" + cntr + "_Cells"), GetStoredSetting<int>("R" + cntr + "_Type"));
                _CellFormation[CellFormation.Count - 1].Offset.X = GetStoredSetting<float>("R" + cntr + "_XOff");
                _CellFormation[CellFormation.Count - 1].Offset.Y = GetStoredSetting<float>("R" + cntr + "_YOff");
            }
            _Origin.X = GetStoredSetting<float>("XPos");
            _Origin.Y = GetStoredSetting<float>("YPos");
            _MovementDirection = GetStoredSetting<int>("Drc");
        }

        // Manually creating a formation row from a set number of cells and a row type
        // if all rows are set the same size, then we have no issues left/right wraps; this causes
        // trouble if the rows differ in size, the longest is used as the driver...
        public void AddRow(int Cells, int Type)
        {
            // Example: rows of 5 and 7 cells give a longest width of 7 * 40 = 280, a
            // RightSideLimit of 272 and an origin X of (ScreenWidth - 272) / 2.
            _CellFormation.Add(new SwarmRow(Cells, Type));

            // Base width on the (asssumed) LongestRow's num. cells (changed and assigned to prevent property/get/set confusion)
            _LongestRowWidth = System.Math.Max(_LongestRowWidth, Cells * (CellOffset * 5));

            // This is for the edge wrap around times; an additional cell width is required if the row isn't five cells long, as the CFI is based on the starting position
            LeftSideLimit = 0;
            RightSideLimit = _LongestRowWidth - CellOffset;

            // Recentre the formation
            _Origin.X = (Constants.ScreenWidth - RightSideLimit) / 2;
        }

        // Work out current cell position given row number and cell number...
        public Vector2 CellCurrentPosition(int Row, int Cell)
        {
            // Row's Y position is based on the heights of the aliens in each of the rows above
            Vector2 Position = new Vector2(0, TopOrigin);
            // Row Y depends on the texture of every row above it, so each "Swarmer" + TypeIndex
            // texture must already be loaded.
            for (int cntr = 0; cntr < Row; cntr++)
                Position.Y += TextureHandler.Textures["Swarmer" + _CellFormation[cntr].TypeIndex].Bounds.Height + RowOffset;

            // Cell's X position is based on the width of the aliens in each of the columns to the left
            // works for any size aliens because we build rows from the centre out, not the edge in...
            Position.X = _Origin.X + (_LongestRowWidth / 2) - (_CellFormation[Row].CellCount * CellOffset * 5) / 2;
            // Shorter rows start in by half the width difference, so they centre under the longest
            // row. For example, 3 cells in a 5-cell formation start 40 pixels in, and each further
            // cell adds 40.
            for (int cntr = 0; cntr < Cell; cntr++)
                Position.X += CellOffset * 5;

            // Slight offset based on our current in-row position, with a half-width offset so our swarmer jumping
            // gets into the gaps (about which we should look very suspicious)
            Position.X += RowOffset;

            // Return our calculated position
            return Position;
        }

        // Find a cell around the lead man to attach a new swarmer to
        public Swarmer GetWingman(List<Swarmer> Swarmers, int LeadManIndex)
        {
            // The leader's row is moved by a random sign and clamped into 0 to rows - 1.
            int SuggestedRow = (int)MathHelper.Clamp(Swarmers[LeadManIndex].SwarmRow + Utility.GetNextRandomSign(true), 0, _CellFormation.Count - 1);
            int SuggestedCell = -1;
            // Stays null when the suggested cell is out of range or no attached, active swarmer
            // occupies it; callers must handle null.
            Swarmer Wingman = null;

            // Different rows of the same size have matching indexes, then choose either empty, left or right
            if (_CellFormation[SuggestedRow].CellCount == _CellFormation[Swarmers[LeadManIndex].SwarmRow].CellCount)
                SuggestedCell = Swarmers[LeadManIndex].SwarmCell + Utility.GetNextRandomSign(SuggestedRow != Swarmers[LeadManIndex].SwarmRow);
            else
            {
                // Shifts by half the difference in length to keep the same column. For example,
                // cell 2 of a 5-cell row maps to cell 3 of a 7-cell row; an even difference then
                // adds a random sign.
                SuggestedCell = Swarmers[LeadManIndex].SwarmCell + (_CellFormation[SuggestedRow].CellCount - _CellFormation[Swarmers[LeadManIndex].SwarmRow].CellCount) / 2;
                // For odd numbers, lean right when decreasing, left when increasing
                if ((_CellFormation[SuggestedRow].CellCount - _CellFormation[Swarmers[LeadManIndex].SwarmRow].CellCount) % 2 != 0)
                    SuggestedCell -= Utility.GetNextRandom(1);
                else
                    SuggestedCell += Utility.GetNextRandomSign(true);
            }

            // If we have a legit cell, check the whole array of swarmers looking for a matching, attached member
            if (SuggestedCell > -1 && SuggestedCell < _CellFormation[SuggestedRow].CellCount)
                for (int cntr = 0; cntr < Swarmers.Count; cntr++)
                    if (Swarmers[cntr].Active && Swarmers[cntr].AttachedToSwarm && Swarmers[cntr].SwarmRow == SuggestedRow && Swarmers[cntr].SwarmCell == SuggestedCell)
                    {
                        Wingman = Swarmers[cntr];
                        break;
                    }

            return Wingman;
        }

        // Check the array, if no active leaders exist, return true
        public bool NoLeadersLeft(List<Swarmer> Swarmers)
        {
            // An empty list counts as having no leaders.
            bool NoLeaders = true;
            for (int cntr = 0; cntr < Swarmers.Count; cntr++)
                if (Swarmers[cntr].Active && Swarmers[cntr].CanLeadFormation)
                {
                    NoLeaders = false;
                    break;
                }
            return NoLeaders;
        }

        // Check the array, if no active elements exist, return true
        public bool Cleared(List<Swarmer> Swarmers)
        {
            // An empty list counts as cleared.
            bool AllDead = true;
            for (int cntr = 0; cntr < Swarmers.Count; cntr++)
                if (Swarmers[cntr].Active)
                {
                    AllDead = false;
                    break;
                }
            return AllDead;
        }

    }
}
