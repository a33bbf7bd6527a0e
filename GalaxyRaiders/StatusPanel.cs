/*
 * Draws the top status bar and timed text prompts, and runs the counted-up bonus results screen
 * after a bonus stage. Prompts live in a dictionary keyed by their display text. Initialize fills
 * it, SetPromptDisplayed turns a prompt on with a duration in updates, and Update counts it down.
 * DisplayGateBonusResults starts the results, and Update then raises the shown gate count step by
 * step, adds the no-miss prompt when earned and finally shows Touch to Continue.
 * BonusLevelResultsComplete tells the caller when counting is done, and prompt state and counters
 * are saved and restored through the storage overrides.
 */
using System;
using System.Collections.Generic;
using TelleFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyRaiders
{
    public class StatusPanel : StoreableObject
    {
        #region Internal Data Type Definitions

        /// <summary>
        /// Display state of one prompt. Its Position X is set to screen centre, and Draw centres
        /// the text on that point.
        /// </summary>
        private class DisplayData
        {
            public Vector2 Position;
            public float Scale;
            public Color Colour;

            public bool Display;
            public int UpdatesRemaining;
            /// <summary>
            /// When non-empty, this text is drawn instead of the dictionary key, which lets a
            /// prompt show changing text such as a running count.
            /// </summary>
            public string AlternativeText;

            public DisplayData(float YPos, float Size, Color Tint)
            {
                Position = new Vector2(Constants.ScreenWidth / 2.0f, YPos);
                Scale = Size;
                Colour = Tint;

                Display = false;
                UpdatesRemaining = 0;
                AlternativeText = "";
            }

            public void Activate(int Duration)
            {
                UpdatesRemaining = Duration;
                Display = true;
            }

            public void Update()
            {
                // A count of -1 or lower means the prompt shows until switched off. Otherwise it
                // hides on the update where the count drops below 1: Activate(90) shows for 90
                // updates, and both Activate(1) and Activate(0) hide after one update.
                if (UpdatesRemaining > -1)
                {
                    if (--UpdatesRemaining < 1)
                    {
                        Display = false;
                    }
                }
            }
        }

        #endregion
        #region Constants

        private const int RenderLayer = 4;

        /// <summary>
        /// Update steps the bonus count only when the cycling counter is 0, which is once every
        /// fifth update.
        /// </summary>
        private const int BonusCounterModulator = 5;

        /// <summary>
        /// Durations are counted in Update calls.
        /// </summary>
        public const int ReadyMessageDisplayUpdates = 90;

        public const int PromptDelayUpdates = 150;

        #endregion

        private RaidersSceneBase _Owner;

        private Dictionary<string, DisplayData> _DisplayPrompts;

        private BonusGate _Gate;
        
        /// <summary>
        /// A nonzero _TotalGates is what marks the results screen as active.
        /// </summary>
        private int _TotalGates;
        private int _ClearedGates;

        /// <summary>
        /// Gates counted so far on the results screen, rising to _ClearedGates.
        /// </summary>
        private int _GateCounter;
        private int _BonusCounterIncrement;

        #region Accessors

        public bool DisplayingBonusLevelResults
        {
            get { return _TotalGates > 0; }
        }

        public bool BonusLevelResultsComplete
        {
            get { return !DisplayingBonusLevelResults || _GateCounter == _ClearedGates; }
        }

        #endregion
        #region Core Logic

        public StatusPanel(RaidersSceneBase Owner)
            : base("Status", "Tellenex_Raiders_GameState")
        {
            _Owner = Owner;

            _DisplayPrompts = new Dictionary<string, DisplayData>();

            // The owner must be a GameplayScene, or this cast throws.
            _Gate = new BonusGate((GameplayScene)Owner, "");
        }

        public void Initialize()
        {
            // Dictionary.Add throws on a repeated key, so Initialize can run only once per panel.
            // RecoverFromRestore and the lookups by prompt name depend on these entries existing.
            _DisplayPrompts.Add("Ready?", new DisplayData(Constants.ScreenHeight / 2.0f, 1.0f, Color.White));
            _DisplayPrompts.Add("Game Over", new DisplayData(Constants.ScreenHeight / 2.0f, 1.0f, Color.White));
            _DisplayPrompts.Add("Touch to Continue", new DisplayData(600, 0.75f, Color.White));
            _DisplayPrompts.Add("Level Clear", new DisplayData(Constants.ScreenHeight / 2.0f, 1.0f, Color.White));
            _DisplayPrompts.Add("Blast Off for Next Zone!", new DisplayData((Constants.ScreenHeight / 2.0f) + 20, 1.0f, Color.Crimson));
            _DisplayPrompts.Add("Time Freeze!", new DisplayData(Constants.ScreenHeight / 2.0f, 1.0f, Color.Yellow));

            _DisplayPrompts.Add("***Bonus Results***", new DisplayData((Constants.ScreenHeight / 2.0f) - 120, 1.5f, Color.Cyan));
            _DisplayPrompts.Add("Gates Cleared", new DisplayData(Constants.ScreenHeight / 2.0f, 1.0f, Color.White));
            _DisplayPrompts.Add("Bonus Value", new DisplayData((Constants.ScreenHeight / 2.0f) + 20, 1.0f, Color.White));
            _DisplayPrompts.Add("No Miss! Bonus 1UP!", new DisplayData((Constants.ScreenHeight / 2.0f) + 60, 1.0f, Color.Cyan));

            _Gate.Start(0, 80);
            _Gate.Reset();
        }

        public void Update()
        {
            // Update information for all currently displayed prompts.
            foreach (KeyValuePair<string, DisplayData> DisplayElement in _DisplayPrompts)
            {
                if (DisplayElement.Value.Display)
                {
                    DisplayElement.Value.Update();
                }
            }

            // Update data for bonus display.
            _BonusCounterIncrement = (_BonusCounterIncrement + 1) % BonusCounterModulator;

            if (DisplayingBonusLevelResults)
            {
                // Example: with 8 of 10 gates cleared, counting takes 8 steps of five updates each
                // and ends showing "Gates Cleared: 8/10" and 8 times ClearedScore points. The 1UP
                // prompt appears only when all 10 are cleared.
                if (_GateCounter < _ClearedGates && _BonusCounterIncrement < 1)
                {
                    _GateCounter++;

                    _DisplayPrompts["Gates Cleared"].AlternativeText = "Gates Cleared: " + _GateCounter + "/" + _TotalGates;
                    _DisplayPrompts["Bonus Value"].AlternativeText = "= " + (_GateCounter * BonusGate.ClearedScore) + " Points!";

                    // Once the count reaches its end, Touch to Continue shows with no time limit,
                    // and BonusLevelResultsComplete returns true from then on.
                    if (_GateCounter == _ClearedGates)
                    {
                        if (_ClearedGates == _TotalGates)
                        {
                            SetPromptDisplayed("No Miss! Bonus 1UP!", -1);

                            AudioHandler.PlaySound("ExtraLife");
                        }

                        SetPromptDisplayed("Touch to Continue", -1);
                    }
                }
            }
        }

        public void Draw(int LayerIndex)
        {
            // The status row runs along the top of the screen. Round shows Level + 1, so level 0
            // reads as Round:1.
            if (LayerIndex == RenderLayer)
            {
                // On screen status indicators.
                _Owner.SpriteRenderer.DrawString(_Owner.Font, "Round:" + (_Owner.CurrentGame.Level + 1), Vector2.Zero, Color.White);

                // Score is centred horizontally by measuring its text. Lives is right-aligned the
                // same way and never shows a value below 0.
                _Owner.SpriteRenderer.DrawString(_Owner.Font, "Score:" + _Owner.CurrentGame.Score,
                    new Vector2((Constants.ScreenWidth - _Owner.Font.MeasureString("Score:" + _Owner.CurrentGame.Score).X) / 2.0f, 0.0f), Color.White);

                _Owner.SpriteRenderer.DrawString(_Owner.Font, "Lives:" + Math.Max(0, _Owner.CurrentGame.Lives),
                    new Vector2(Constants.ScreenWidth - _Owner.Font.MeasureString("Lives:" + Math.Max(0, _Owner.CurrentGame.Lives)).X, 0.0f), Color.White);

                foreach (KeyValuePair<string, DisplayData> DisplayElement in _DisplayPrompts)
                {
                    if (DisplayElement.Value.Display)
                    {
                        // An origin at half the measured text size centres each prompt on its
                        // Position, scaled by its Scale.
                        if (string.IsNullOrEmpty(DisplayElement.Value.AlternativeText))
                        {
                            _Owner.SpriteRenderer.DrawString(_Owner.Font, DisplayElement.Key, DisplayElement.Value.Position, DisplayElement.Value.Colour, 0.0f,
                                _Owner.Font.MeasureString(DisplayElement.Key) / 2.0f, DisplayElement.Value.Scale, SpriteEffects.None, 0.5f);
                        }
                        else
                        {
                            _Owner.SpriteRenderer.DrawString(_Owner.Font, DisplayElement.Value.AlternativeText, DisplayElement.Value.Position, DisplayElement.Value.Colour, 0.0f,
                                _Owner.Font.MeasureString(DisplayElement.Value.AlternativeText) / 2.0f, DisplayElement.Value.Scale, SpriteEffects.None, 0.5f);
                        }
                    }
                }
            }

            // The gate receives every layer index, unlike the text above, which draws only on
            // layer 4.
            _Gate.Draw(LayerIndex);
        }

        public void Reset()
        {
            // AlternativeText is left as it is; DisplayGateBonusResults overwrites the two texts
            // it uses before showing them.
            DisableAllPrompts();

            _TotalGates = 0;
            _ClearedGates = 0;
            _GateCounter = 0;
            _Gate.Reset();
            _BonusCounterIncrement = 0;
        }

        #endregion 
        #region Save and Restore

        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            foreach (KeyValuePair<string, DisplayData> PromptInformation in _DisplayPrompts)
            {
                // Keys are the prompt text plus a suffix, so a renamed prompt is stored under new
                // keys.
                AddStoredSetting(PromptInformation.Key + "_UD", PromptInformation.Value.UpdatesRemaining);
                AddStoredSetting(PromptInformation.Key + "_Display", PromptInformation.Value.Display);
                AddStoredSetting(PromptInformation.Key + "_Alt", PromptInformation.Value.AlternativeText);
            }

            AddStoredSetting("TotalGates", _TotalGates);
            AddStoredSetting("ClearGates", _ClearedGates);
            AddStoredSetting("GateCount", _GateCounter);
            AddStoredSetting("BonusInc", _BonusCounterIncrement);
        }
        
        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            // Only prompts already in the dictionary are restored, so Initialize must run before
            // this.
            foreach (KeyValuePair<string, DisplayData> PromptInformation in _DisplayPrompts)
            {
                PromptInformation.Value.UpdatesRemaining = GetStoredSetting<int>(PromptInformation.Key + "_UD");
                PromptInformation.Value.Display = GetStoredSetting<bool>(PromptInformation.Key + "_Display");
                PromptInformation.Value.AlternativeText = GetStoredSetting<string>(PromptInformation.Key + "_Alt");
            }

            _TotalGates = GetStoredSetting<int>("TotalGates");
            _ClearedGates = GetStoredSetting<int>("ClearGates");
            _GateCounter = GetStoredSetting<int>("GateCount");
            _BonusCounterIncrement = GetStoredSetting<int>("BonusInc");
            
            // The gate's own state is not stored but rebuilt here. It is reset outside the results
            // screen, or placed back 80 pixels above centre while the results are shown.
            _Gate.Start(0, 80);

            if (!DisplayingBonusLevelResults) { _Gate.Reset(); }
            else { _Gate.SetPosition((Constants.ScreenWidth - _Gate.Width) / 2.0f, (Constants.ScreenHeight / 2.0f) - 80); }
        }

        #endregion 
        #region Interface

        public void SetPromptDisplayed(string Prompt, int Duration)
        {
            // Unknown prompt names are ignored.
            if (_DisplayPrompts.ContainsKey(Prompt))
            {
                _DisplayPrompts[Prompt].Activate(Duration);
            }
        }

        public void DisableAllPrompts()
        {
            foreach (KeyValuePair<string, DisplayData> DisplayElement in _DisplayPrompts)
            {
                DisplayElement.Value.Display = false;
            }
        }

        public void DisplayGateBonusResults(int TotalGates, int ClearedGates)
        {
            _TotalGates = TotalGates;
            _ClearedGates = ClearedGates;
            // Counting restarts from 0 on each call, and Update then raises it.
            _GateCounter = 0;

            // The gate is centred horizontally, 80 pixels above screen centre, between the heading
            // at 120 above and the count at the centre.
            _Gate.SetPosition((Constants.ScreenWidth - _Gate.Width) / 2.0f, (Constants.ScreenHeight / 2.0f) - 80);
            _DisplayPrompts["Gates Cleared"].AlternativeText = "Gates Cleared: 0/" + _TotalGates;
            _DisplayPrompts["Bonus Value"].AlternativeText = "= 0" + " Points!";
            SetPromptDisplayed("***Bonus Results***", -1);
            SetPromptDisplayed("Gates Cleared", -1);
            SetPromptDisplayed("Bonus Value", -1);

            // With no gates cleared there is nothing to count up, so the prompt shows at once.
            if (_ClearedGates == 0)
                SetPromptDisplayed("Touch to Continue", -1);
        }

        #endregion
    }
}
