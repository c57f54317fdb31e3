/*
 * Animates a page turn of a C1Book. It uses an empty Storyboard as a repeating timer that moves a
 * point toward a target step by step and passes each point to Book.UpdatePageTurn. TurnPage
 * records a PageTurnParams and starts the timer. Each Completed callback either takes one more
 * step or, near the target, ends the turn, changes CurrentPage and may refresh the book. The
 * fields _lastMovement, _turnMovementLastPosition and _turnMovementStarted carry the state between
 * TurnPage and the callbacks, so only one turn runs at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace C1.Silverlight.Extended
{
    internal class BookMovementsManager
    {
        C1Book _book;

        /// <summary>
        /// Has no child animations; only its Completed event is used, to drive one step of the
        /// turn.
        /// </summary>
        Storyboard _turnMovement;
        PageTurnParams _lastMovement;
        /// <summary>
        /// True from the moment TurnPage starts a turn until the callback reaches the target or a
        /// cancelling request stops it; while true, TurnPage refuses new turns.
        /// </summary>
        bool _turnMovementStarted = false;

        Point _turnMovementLastPosition;

        public BookMovementsManager(C1Book book)
        {
            _book = book;

            _turnMovement = new Storyboard();
            _turnMovement.Duration = new Duration(TimeSpan.FromMilliseconds(30));
            _turnMovement.Completed += new EventHandler(_turnMovement_Completed);
        }

        private C1Book Book
        {
            get
            {
                return _book;
            }
        }

        public bool IsBusy
        {
            get
            {
                // _lastMovement is read only while a turn runs, so the null it holds before the
                // first turn is never dereferenced here.
                return _turnMovementStarted && !_lastMovement.IsCancelable;
            }
        }

        public bool TurnPage(PageTurnParams movement)
        {
            // A cancelling request stops the running turn only if that turn is cancelable or none
            // has run yet. RefreshAtStart forces Book.Refresh(true) even when no turn is running.
            if (movement.CancelPendingTurn)
            {
                if (_lastMovement == null || _lastMovement.IsCancelable)
                {
                    if (_turnMovementStarted || movement.RefreshAtStart)
                    {
                        _turnMovement.Stop();
                        _turnMovementStarted = false;
                        Book.Refresh(true);
                    }
                }
            }

            // When a turn is still running, the request is dropped and false is returned, for
            // example when the running turn is not cancelable.
            if (!_turnMovementStarted)
            {
                _lastMovement = movement;
                _turnMovementLastPosition = _lastMovement.Origin;
                _turnMovementStarted = true;
                // Each step lasts one thirteenth of Book.TurnInterval, in milliseconds.
                _turnMovement.Duration = new Duration(TimeSpan.FromMilliseconds(Book.TurnInterval / 13));
                _turnMovement.Begin();
                return true;
            }

            return false;
        }

        private void _turnMovement_Completed(object sender, EventArgs e)
        {
            Point nextPosition = new Point(0, 0);
            // Each step covers a third of the remaining distance, so the gap shrinks to 2/3 each
            // time. For example, X going from 300 toward -300 passes 100, -33.3 and -122.2, and
            // stepping stops once the next point is within 5 of the target on both axes.
            nextPosition.X = _turnMovementLastPosition.X + (_lastMovement.Target.X - _turnMovementLastPosition.X) / 3;
            nextPosition.Y = _turnMovementLastPosition.Y + (_lastMovement.Target.Y - _turnMovementLastPosition.Y) / 3;

            if (Math.Abs(nextPosition.X - _lastMovement.Target.X) < 5 && Math.Abs(nextPosition.Y - _lastMovement.Target.Y) < 5)
            {
                // CurrentPage moves by two only if the final point lies past X = 0 in the turn's
                // direction; otherwise it stays unchanged.
                if (nextPosition.X < 0 && (_lastMovement.Forward))
                {
                    Book.CurrentPage += 2;
                }
                if (nextPosition.X > 0 && (!_lastMovement.Forward))
                {
                    Book.CurrentPage -= 2;
                }
                _turnMovementStarted = false;

                // Refreshes when the movement asked for it, or when folds are always shown and
                // this turn was not a fold display.
                if (
                    _lastMovement.RefreshWhenDone ||
                    (Book.ShowPageFold == PageFoldVisibility.Always && !_lastMovement.IsShowingFoldTurn)
                )
                    Book.Refresh();
            }
            else
            {
                // Not yet near the target: the book draws this step, the new point is stored, and
                // the timer restarts for the next step.
                Book.UpdatePageTurn(_lastMovement.ReferencePoint, nextPosition, _lastMovement.Forward);
                _turnMovementLastPosition = nextPosition;
                _turnMovement.Begin();
            }
        }

        /// <summary>
        /// Halts the timer without clearing _turnMovementStarted or _lastMovement.
        /// </summary>
        internal void Stop()
        {
            _turnMovement.Stop();
        }
    }

    /// <summary>
    /// Immutable inputs for one turn; only the constructors set the properties.
    /// </summary>
    internal class PageTurnParams
    {
        public Point ReferencePoint { get; private set; }
        public Point Origin { get; private set; }
        public Point Target { get; private set; }
        public bool Forward { get; private set; }
        public bool RefreshWhenDone { get; private set; }
        public bool RefreshAtStart { get; private set; }
        public bool CancelPendingTurn { get; private set; }
        public bool IsCancelable { get; private set; }
        public bool IsShowingFoldTurn { get; private set; }

        /// <summary>
        /// Same as the full constructor with isShowingFoldTurn set to false. Note that
        /// refreshAtStart comes before refreshAtTheEnd, which is stored as RefreshWhenDone.
        /// </summary>
        public PageTurnParams(Point referencePoint, Point origin, Point target, bool forward, bool refreshAtStart, bool refreshAtTheEnd, bool cancelPendingTurn, bool isCancelable)
            : this(referencePoint, origin, target, forward, refreshAtStart, refreshAtTheEnd, cancelPendingTurn, isCancelable, false)
        {
        }

        public PageTurnParams(Point referencePoint, Point origin, Point target, bool forward, bool refreshAtStart, bool refreshAtTheEnd, bool cancelPendingTurn, bool isCancelable, bool isShowingFoldTurn)
        {
            ReferencePoint = referencePoint;
            Origin = origin;
            Target = target;
            Forward = forward;
            RefreshWhenDone = refreshAtTheEnd;
            RefreshAtStart = refreshAtStart;
            CancelPendingTurn = cancelPendingTurn;
            IsCancelable = isCancelable;
            IsShowingFoldTurn = isShowingFoldTurn;
        }

        public override string ToString()
        {
            return string.Format("reference {0}, from {1}, to {2}, forward {3}", ReferencePoint, Origin, Target, Forward);
        }
    }
}
