/*
 * Feeds hand-built ETW records into FPD's trace callback and checks what the front-panel code
 * makes of them. It checks the events collected in FPDSink, the sessions from FPDSessionTracker,
 * the answers from FPDStatusQuery, and the matching of expected events in FPD.GetFeedback. Each
 * test calls NewFpd first, which empties the shared sink and creates an FPD without running its
 * constructor. The tests read and reset that shared state, so they run one after another.
 */
using System;
using System.Runtime.Serialization;
using ehFPDEventLib;
using Xunit;
using static ETW.Diagnostics;

// FPD keeps its state in statics, so its tests run one after another in one class.
public class FpdTests
{
    const string FpdClass = "{B94DEB19-CFFB-43f4-8778-F34C2F93DA0A}";

    // Hands a front-panel event record to the ETW callback as ProcessTrace would.
    static unsafe void Fire(string id, string name, string value, string guid = FpdClass)
    {
        // The record is 150 chars, with the id at 0, the name at 60 and the value at 90. The chars
        // after each field stay zero, so each field must fit its slot.
        char[] mof = new char[150];
        id.CopyTo(0, mof, 0, id.Length);
        name.CopyTo(0, mof, 60, name.Length);
        value.CopyTo(0, mof, 90, value.Length);
        // `fixed` pins the array so that MofData stays valid during the callback, which runs
        // synchronously.
        fixed (char* p = mof)
        {
            EVENT_TRACE ev = new EVENT_TRACE();
            ev.Header.Guid = new Guid(guid);
            ev.Header.TimeStamp = DateTime.Now.ToFileTime();
            ev.Header.ProcessId = 42;
            ev.MofData = p;
            FPD.EventHandler.StreamTraceEvent(ref ev);
        }
    }

    static FPD NewFpd()
    {
        FPDSink.ResetEvents();
        // GetUninitializedObject creates the FPD without calling any constructor.
        return (FPD)FormatterServices.GetUninitializedObject(typeof(FPD));
    }

    [Fact]
    public void EventsAreDecodedAndTheirSessionTracked()
    {
        FPD fpd = NewFpd();
        Fire("7", "TVTuner", "True");
        Fire("7", "TrackNumber", "5");
        Fire("7", "SessionEnd", "");
        Fire("7", "TrackNumber", "6");
        Fire("8", "Play", "1", "{00000000-0000-0000-0000-000000000001}");

        FPDEventCollection events = FPDSink.GetFPDEvents();
        // Only four events count, because the fifth record carries a GUID other than the FPD
        // class.
        Assert.Equal(4, events.Count);
        FPDEvent[] e = (FPDEvent[])events.ToArray(typeof(FPDEvent));
        // Event names come back as XML-style tags with a lowercase first letter.
        Assert.Equal(new[] { "tvTuner", "trackNumber", "sessionEnd", "trackNumber" }, Array.ConvertAll(e, x => x.eFPD));
        // TVTuner "True" starts S_TV, which lasts through SessionEnd; the next event falls to
        // S_None.
        Assert.Equal(new[] { VALIDSESSIONS.S_TV, VALIDSESSIONS.S_TV, VALIDSESSIONS.S_TV, VALIDSESSIONS.S_None }, Array.ConvertAll(e, x => x.eSession));
        // The state keeps the last track number, 6. The current channel stays 5, the track number
        // from the TV session.
        Assert.Equal("6", fpd.QueryFPDState("trackNumber"));
        Assert.Equal("5", FPDStatusQuery.GetCurrentChannel());
        Assert.False(FPDStatusQuery.IsTVTunerSession());
        // Reading the events drains them, so a second call finds none.
        Assert.Empty(FPDSink.GetFPDEvents());
    }

    [Fact]
    public void SessionRulesAndStatus()
    {
        NewFpd();
        // The session depends on the event and its value: CD "True" is S_CD while "False" is
        // S_StreamingMusic.
        Assert.Equal(VALIDSESSIONS.S_NewSession, FPDSessionTracker.GetSession("1", "SessionBegin", ""));
        Assert.Equal(VALIDSESSIONS.S_Unknown, FPDSessionTracker.GetSession("1", "SessionEnd", ""));
        Assert.Equal(VALIDSESSIONS.S_StreamingMusic, FPDSessionTracker.GetSession("2", "CD", "False"));
        Assert.Equal(VALIDSESSIONS.S_CD, FPDSessionTracker.GetSession("2", "CD", "True"));
        Assert.Equal(VALIDSESSIONS.S_Extensibility, FPDSessionTracker.GetSession("3", "MediaName", "x"));
        Assert.Equal(VALIDSESSIONS.S_DVD, FPDSessionTracker.GetSession("3", "DVD", "x"));
        Assert.Equal("unknownTag", FPDUtils.GetTagAsXMLTag("NoSuchTag"));
        // GetSessionID ignores case and maps S_NewSession to S_None.
        Assert.Equal(VALIDSESSIONS.S_DVD, FPDUtils.GetSessionID("S_dvd"));
        Assert.Equal(VALIDSESSIONS.S_None, FPDUtils.GetSessionID("S_NewSession"));

        Fire("9", "FS_Guide", "");
        Fire("9", "Play", "");
        Fire("9", "Error", "True");
        Assert.True(FPDStatusQuery.IsFSInGuide());
        Assert.True(FPDStatusQuery.IsMediaPlaying());
        Assert.True(FPDStatusQuery.IsErrorDialogUp());
        Fire("9", "Stop", "");
        // Stop clears the playing flag that Play set.
        Assert.False(FPDStatusQuery.IsMediaPlaying());
    }

    [Fact]
    public void ExpectedEventsMatchOnNameValueAndSession()
    {
        FPDEventCollection got = new FPDEventCollection();
        got.Add(new FPDEvent("play", "TRUE", VALIDSESSIONS.S_DVD));
        got.Add(new FPDEvent("trackTime", "10.5", VALIDSESSIONS.S_DVD));
        // Values match without regard to case, and a session left out matches any session.
        Assert.True(got.Contains(new FPDEvent("play", "true")));
        Assert.True(got.Contains(new FPDEvent("play", "true", "s_dvd")));
        Assert.False(got.Contains(new FPDEvent("play", "true", "s_cd")));
        Assert.False(got.Contains("play"));
        FPDEvent near = new FPDEvent("trackTime", "10", "s_dvd");
        // 10 against a stored 10.5 fails with the default tolerance but matches once dDelta is 1.
        Assert.False(got.Contains(near));
        near.dDelta = 1;
        Assert.True(got.Contains(near));
    }

    [Fact]
    public void FeedbackPassesOnEventsThatCameAndFailsOnTimeout()
    {
        FPD fpd = NewFpd();
        Fire("4", "DVD", "True");
        Fire("4", "Play", "True");
        FPDEventCollection expected = new FPDEventCollection();
        expected.Add(new FPDEvent("play", "True", "S_DVD"));
        // Both expected events had already fired, so this passes within the 2 s allowed.
        FPDResult result = fpd.GetFeedback(expected, 2000, DateTime.Now);
        Assert.Equal(ResultType.pass, result.ResultType);

        expected.Add(new FPDEvent("pause", "True"));
        Fire("4", "Play", "True");
        result = fpd.GetFeedback(expected, 200, DateTime.Now);
        // "pause" never fires, so after 200 ms the result is failContinue with this message.
        Assert.Equal(ResultType.failContinue, result.ResultType);
        Assert.Equal("Not all expected events came back.", result.sErrorMessage);

        // An empty expected list passes even with no wait at all.
        Assert.Equal(ResultType.pass, fpd.GetFeedback(new FPDEventCollection(), 0, DateTime.Now).ResultType);
    }

    [Fact]
    public void RelativeTrackTimeCompletesWithItsSpeed()
    {
        FPD fpd = NewFpd();
        Fire("5", "TrackTime", "10");
        Fire("5", "TrackTime", "10.3");
        FPDEvent relative = new FPDEvent("trackTime", "", "S_None", true);
        relative.nWait = 100;
        FPDEventCollection expected = new FPDEventCollection();
        expected.Add(relative);

        FPDResult result = fpd.GetFeedback(expected, 5000, DateTime.Now);
        Assert.Equal(ResultType.pass, result.ResultType);
        // The expected 3.0 matches the 0.3 gain in track time over the 100 ms nWait.
        Assert.Equal(3.0, relative.dSpeed, 6);
    }
}
