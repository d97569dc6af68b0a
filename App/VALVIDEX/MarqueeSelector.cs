/*
 * Sends a finished marquee rectangle to whichever mode is active, together with the selection type
 * chosen at that moment. A static Instance points to the most recently constructed selector. Modes
 * switch through it: Activate makes a mode current, and Deactivate falls back to the
 * project-object default. Dispose clears Instance only if no newer selector has replaced it.
 */
using System;
using VALVIDEX.Utility;
using UnityEngine;

namespace VALVIDEX
{
    public class MarqueeSelector : IMarqueeSelector, IDisposable
    {
        public static MarqueeSelector Instance { get; private set; }

        public readonly ProjectObjectMarquee DefaultMode;
        public readonly ISelectionTypeController SelectionTypeController;

        public Mode CurrentMode { get; private set; }

        public MarqueeSelector ( ProjectObjectMarquee projectObjectMarquee, ISelectionTypeController selectionTypeController )
        {
            this.DefaultMode = projectObjectMarquee;
            this.SelectionTypeController = selectionTypeController;
            this.CurrentMode = this.DefaultMode;

            Instance = this;
        }

        public void Dispose ()
        {
            if( Instance == this )
            {
                Instance = null;
            }
        }

        public static void ActivateDefaultMode ()
        {
            // Does nothing when no selector exists.
            Instance?.DefaultMode.Activate();
        }

        public void OnRelease ( Rect screenArea )
        {
            SelectionType currentSelectionType = this.SelectionTypeController.CurrentType;
            this.CurrentMode.OnRelease( currentSelectionType, screenArea );
        }

        public abstract class Mode
        {
            public abstract void OnRelease ( SelectionType selectionType, Rect screenArea );

            /// <summary>
            /// Instance must be set here; a null Instance throws.
            /// </summary>
            public void Activate ()
            {
                MarqueeSelector.Instance.CurrentMode = this;
            }

            /// <summary>
            /// Any mode, including the default itself, hands control back to the default mode.
            /// </summary>
            public void Deactivate ()
            {
                MarqueeSelector.Instance.DefaultMode.Activate();
            }
        }
    }
}
