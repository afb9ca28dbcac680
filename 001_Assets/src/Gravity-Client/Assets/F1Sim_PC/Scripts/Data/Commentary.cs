/*
 * Runs in-race driver feedback prompts, one slot for each of two drivers, and timed commentary
 * lines, raising show and hide events through EventRouter.Global so that other code can display
 * them. Update advances three timers every frame and clears any feedback or comment that has
 * outlived its Duration. A feedback request passes through PlayFeedback, then the gates in
 * CanPlayFeedback, then the repeat-interval check in PlayFeedbackLine, before SetFeedback fills
 * the slot. Accepting or dismissing can add an id to a block list that StartRace empties again.
 * Commentary picks the last matching comment, cycles through its lines and only replaces a playing
 * comment of strictly lower priority.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuaroLia;

[Serializable]
public class CommentaryComment {
    [Tooltip("Only used to display in the editor")]
    public string Id;

    public ECommentId CommentId;
    public CommentaryWidgetStyle Style;

    /// <summary>
    /// As a byte this ranges 0-255. PlayCommentary refuses a new comment when the current one's
    /// priority is greater than or equal to it, so two comments of equal priority never interrupt
    /// each other.
    /// </summary>
    public byte Priority = 128; // higher priority comments play even if another comment is already playing
    public float Duration = 3;  // when we display this comment, how long before it goes away?
    public sbyte LastLinePlayed = -1; // when this comment has multiple lines to play (eg for the random ones) what has been played last?

    public string Title = String.Empty;
    public List<string> Messages = new List<string>();
}

[Serializable]
public class DriverFeedback {
    [Tooltip("Only used to display in the editor")]
    public string Id;

    public EFeedbackId FeedbackId;
    public EFeedbackActionId FeedbackAction;
    public EFeedbackReappearanceType Reappearance;

    public string Message;
    public string CancelButtonText;
    public string ConfirmButtonText;

    [Tooltip("How long to show it before automatically dismissing")]
    public float Duration = 3;
    [Tooltip("How long to wait before showing the same feedback again")]
    public float Interval = 7;
}

public class Commentary : MonoBehaviour {
    // persistent data

    public List<DriverFeedback> Feedback = new List<DriverFeedback>();
    /// <summary>
    /// Searched from the end, so with duplicate ids the last entry in the list wins.
    /// </summary>
    public List<CommentaryComment> Comments = new List<CommentaryComment>();

    // NOTE Not a dictionary because we want to be able to edit many in the editor

    // active commentary

    float TimerFeedback1, TimerFeedback2;
    /// <summary>
    /// Reset only when a comment starts, and compared against CurrentComment.Duration in Update.
    /// </summary>
    float TimerCommentary;

    /// <summary>
    /// The feedback currently shown for each driver; null means the slot is free. CanPlayFeedback
    /// requires this before a new one may start.
    /// </summary>
    DriverFeedback Driver1;
    DriverFeedback Driver2;

    /// <summary>
    /// What the slot held before its last change. StopCurrentFeedback clears the slot through
    /// SetFeedback, so after a hide this holds the feedback just shown, which is what the repeat
    /// check needs.
    /// </summary>
    DriverFeedback Driver1Previous;
    DriverFeedback Driver2Previous;

    /// <summary>
    /// Ids blocked for the rest of the race after an accept or dismiss; cleared only by StartRace.
    /// </summary>
    List<EFeedbackId> feedbacksToNotPlay = new List<EFeedbackId>();

    /// <summary>
    /// If we want feedback available on the final lap, put the feedback ID in this list
    /// </summary>
    static List<EFeedbackId> playOnFinalLap = new List<EFeedbackId>() {
        QuaroLia.EFeedbackId.YouFinishThisRaceInPole,
    };

    /// <summary>
    /// Scans backwards and skips entries with an empty Message, so a defined id with no text counts
    /// as undefined. Returns null when nothing matches.
    /// </summary>
    DriverFeedback GetFeedbackById(EFeedbackId id) {
        DriverFeedback feedback = null;

        for (int i = Feedback.Count - 1; i >= 0; i--) {
            if (Feedback[i].FeedbackId == id && Feedback[i].Message.Length > 0) {
                feedback = Feedback[i];
                break;
            }
        }

        return feedback;
    }

    /// <summary>
    /// Any index other than 0 reads driver 2's slot.
    /// </summary>
    public DriverFeedback CurrentFeedback(int driverIndex)
    {
        return ( driverIndex == 0 ? Driver1 : Driver2 );
    }
    public CommentaryComment CurrentComment { get; private set; }

    /// <summary>
    /// The timers run every frame even while a slot is empty. A feedback timer therefore measures
    /// time since that driver's last feedback start, which PlayFeedbackLine reuses for its Interval
    /// check. Items are hidden only once a timer is strictly greater than Duration.
    /// </summary>
    void Update() {
        TimerFeedback1 += Time.deltaTime;
        TimerFeedback2 += Time.deltaTime;
        TimerCommentary += Time.deltaTime;

        if (Driver1 != null && TimerFeedback1 > Driver1.Duration)
        {
            StopCurrentFeedback(0);
        }

        if (Driver2 != null && TimerFeedback2 > Driver2.Duration)
        {
            StopCurrentFeedback(1);
        }

        if (CurrentComment != null && TimerCommentary > CurrentComment.Duration)
        {
            StopCurrentCommentary();
        }
    }

    /// <summary>
    /// Any index other than 0 writes driver 2's slot. The old value moves to the Previous field
    /// before the overwrite.
    /// </summary>
    public void SetFeedback(int driverIndex, DriverFeedback feedback)
    {
        if (driverIndex == 0) {
            Driver1Previous = Driver1;
            Driver1 = feedback;
        }
        else {
            Driver2Previous = Driver2;
            Driver2 = feedback;
        }
    }

    /// <summary>
    /// Empties the slots without raising hide events. Previous feedback and the timers carry over
    /// into the new race.
    /// </summary>
    public void StartRace()
    {
        feedbacksToNotPlay.Clear();

        // Remove the existing feedback for drivers
        Driver1 = null;
        Driver2 = null;
    }

    #region Feedback

    /// <summary>
    /// Try to play the feedback
    /// </summary>
    public void PlayFeedback(EFeedbackId feedbackId, int driverIndex) {

        if (!CanPlayFeedback(feedbackId, driverIndex)) {
            return;
        }

        // This lookup only decides whether to log; PlayFeedbackLine repeats it for the actual
        // play.
        DriverFeedback feedback = GetFeedbackById(feedbackId);

        if (feedback != null) {
            PlayFeedbackLine(driverIndex, feedbackId);
        }
        else {
            Debug.LogFormat("Ignoring feedback {0} as it has not been defined", feedbackId);
        }
    }

    /// <summary>
    /// Checks run in order: race mode, race screen, at least 10 seconds of race time, not blocked,
    /// local car neither retired nor finished, final-lap allow list, then an empty slot. The first
    /// failing check returns false.
    /// </summary>
    bool CanPlayFeedback(EFeedbackId feedbackId, int driverIndex) {
        if (Game.RaceMode != QuaroLia.RaceMode.Race)
        {
            return false;
        }

        if (Game.ScreenManager.CurrentScreen.ScreenName != ScreenNames.RaceScreen) {
            return false;
        }

        if (Game.Race.RaceTime < 10f)
        {
            return false;
        }

        if (feedbacksToNotPlay.Contains(feedbackId))
        {
            return false;
        }

        var car = Game.Race.Cars.GetLocalPlayerCar(driverIndex);
        if (car.Retired || car.FinishedRace) {
            return false;
        }

        if (Game.Race.IsFinalLap && !playOnFinalLap.Contains(feedbackId)) {
            return false;
        }

        // Only display feedback if there is nothing currently showing for this driver.
        if ((driverIndex == 0 && Driver1 != null)
            || (driverIndex == 1 && Driver2 != null)) {
            // we're already showing some feedback for this driver
            return false;
        }

        return true;
    }

    /// <summary>
    /// Dropping a repeat within the Interval only applies when the same id was the driver's last
    /// feedback. Example with Duration 3 and Interval 7: the feedback shows at timer 0 and hides at
    /// about 3 s; a repeat at 5 s is ignored, and one at 7.1 s plays. The timer is reset before the
    /// null and duration checks, so a feedback that ends up not shown still restarts that driver's
    /// timer.
    /// </summary>
    protected void PlayFeedbackLine(int driverIndex, EFeedbackId feedbackId) {
        // play this feedback
        DriverFeedback feedback = GetFeedbackById(feedbackId);

        // check the previous feedback for this driver to see if we're allowed to show this again
        var prevFeedback = driverIndex == 0 ? Driver1Previous : Driver2Previous;
        bool same = prevFeedback != null && prevFeedback.FeedbackId == feedbackId;
        if (same) {
            float timer = driverIndex == 0 ? TimerFeedback1 : TimerFeedback2;
            bool allowed = timer > prevFeedback.Interval;
            if (!allowed) {
                return;
            }
        }

        if (driverIndex == 0) {
            TimerFeedback1 = 0;
        } else if (driverIndex == 1) {
            TimerFeedback2 = 0;
        }
        else {
            // Only indices 0 and 1 get this far without an exception.
            throw new ArgumentException($"Invalid driver index {driverIndex}");
        }

        if( feedback == null ) {
            Debug.LogErrorFormat("Couldn't find feedback {0}", feedbackId);
            return;
        }

        // Don't try to show anything with no duration
        if( feedback.Duration <= 0f  ) {
            return;
        }

        SetFeedback(driverIndex, feedback);
        // The payload is an object array of the feedback and the driver index.
        EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowDriverFeedback, new object[] { feedback, driverIndex });
    }

    /// <summary>
    /// Dismissing blocks ids marked Never or OnlyIfConfirmed, so an OnlyIfConfirmed feedback can
    /// return only after it has been accepted.
    /// </summary>
    public void DismissCurrentFeedback(int driverIndex)
    {
        var driverFeedback = this.CurrentFeedback(driverIndex);
        if( driverFeedback == null )
        {
            Debug.LogErrorFormat("Trying to dismiss feedback for driver {0} but there is none active", driverIndex);
            return;
        }

        //inhibit replaying this feedback
        if (driverFeedback.Reappearance == EFeedbackReappearanceType.Never
            || driverFeedback.Reappearance == EFeedbackReappearanceType.OnlyIfConfirmed)
        {
            feedbacksToNotPlay.Add(driverFeedback.FeedbackId);
        }
        StopCurrentFeedback(driverIndex);
    }

    /// <summary>
    /// Accepting blocks Never and OnlyIfDismissed, the mirror of DismissCurrentFeedback.
    /// </summary>
    public void AcceptCurrentFeedback(int driverIndex)
    {
        var driverFeedback = this.CurrentFeedback(driverIndex);
        if (driverFeedback == null)
        {
            Debug.LogErrorFormat("Trying to accept feedback for driver {0} but there is none active", driverIndex);
            return;
        }

        //inhibit replaying this feedback
        if (driverFeedback.Reappearance == EFeedbackReappearanceType.Never
            || driverFeedback.Reappearance == EFeedbackReappearanceType.OnlyIfDismissed)
        {
            feedbacksToNotPlay.Add(driverFeedback.FeedbackId);
        }
        StopCurrentFeedback(driverIndex);
    }

    /// <summary>
    /// Raises the hide event even when the slot is already empty.
    /// </summary>
    public void StopCurrentFeedback(int driverIndex) {
        SetFeedback(driverIndex, null);

        EventRouter.Global.RouteEvent(MultiplayerEventCode.HideDriverFeedback, driverIndex);
    }
    #endregion

    #region Commentary

    /// <summary>
    /// Only the last comment matching the id with at least one message is considered. If the
    /// current comment's priority is at least as high, the loop breaks without advancing
    /// LastLinePlayed, so that line stays unused until the next call.
    /// </summary>
    public void PlayCommentary(ECommentId commentId, params string[] strings) {
        if (Game.RaceMode != QuaroLia.RaceMode.Race) {
            return;
        }

        int commentIndex = -1;
        int lineIndex = -1;
        for (int i = Comments.Count - 1; i >= 0; i--) {
            var comment = Comments[i];
            if (comment.CommentId == commentId && comment.Messages.Count > 0) {
                // if current comment has a higher priority we don't want to play this one over the top
                if (CurrentComment != null && CurrentComment.Priority >= comment.Priority) {
                    break;
                }

                if (++comment.LastLinePlayed == comment.Messages.Count) {
                    comment.LastLinePlayed = 0;
                }
                lineIndex = comment.LastLinePlayed;

                commentIndex = i;
                break;
            }
        }

        // Both indices are set together, so either being set means a comment was chosen.
        if (commentIndex >= 0 && lineIndex >= 0) {
            PlayCommentaryLine(commentIndex, lineIndex, strings);
        }
    }

    /// <summary>
    /// CurrentComment and the timer are set before formatting, so Update starts counting Duration
    /// even if formatting fails.
    /// </summary>
    protected void PlayCommentaryLine(int commentIndex, int lineIndex, params string[] strings) {
        // play this commentblock
        CommentaryComment comment = Comments[commentIndex];

        if (comment == null) {
            Debug.LogFormat("Ignoring comment {0} as it has not been defined", commentIndex);
            return;
        }

        CurrentComment = comment;

        TimerCommentary = 0;
        string message;

        // Only insert strings into the line when some were passed in.
        if (strings == null || strings.Length == 0) {
            message = comment.Messages[lineIndex];
        }
        else {
            try {
                // The string array is passed as the format arguments, so {0} takes strings[0]. A
                // placeholder beyond the supplied count, or a malformed brace, throws
                // FormatException.
                message = String.Format(comment.Messages[lineIndex], strings);
            } catch (System.FormatException) {
                string values = string.Empty;
                foreach (var s in strings) {
                    values += s + ", ";
                }
                Debug.LogErrorFormat("FormatException when insert strings into \"{0}\" {1}", comment.Messages[lineIndex], values);
                // Falls back to the unformatted line so something still displays.
                message = comment.Messages[lineIndex];
            }
        }

        EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowCommentary, new object[] { CurrentComment, message });
    }

    /// <summary>
    /// Clears only the comment; the feedback slots are untouched even though the event raised is
    /// HideCommentaryAndFeedback.
    /// </summary>
    public void StopCurrentCommentary() {
        // hide the current comment
        CurrentComment = null;

        EventRouter.Global.RouteEvent(MultiplayerEventCode.HideCommentaryAndFeedback);
    }

    /// <summary>
    /// Also empties both feedback slots, each raising its own hide event.
    /// </summary>
    public void StopAllCommentary() {
        EventRouter.Global.RouteEvent(MultiplayerEventCode.HideCommentaryAndFeedback);
        StopCurrentCommentary();
        StopCurrentFeedback(0);
        StopCurrentFeedback(1);

    }

    #endregion
}
