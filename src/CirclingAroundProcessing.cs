using System;

public class CirclingAroundProcessing : ClipProcessing, IRecordable
{
    public event Action RecordingFinished;
    public event Action OnPlaybackComplete;
    public event Action<float> OnProgress;

    public float ClipTime { get; set; }
    public float SideTilt;
    public bool isReverce;
    public bool isSmooth;
    public float Altitude;
    public float Radius;
    public float FlightAngle;

    public override bool RecalculateProcessing(bool isFirstProcessing = false) => throw new NotImplementedException("TODO-FILL");
    public void Play() => throw new NotImplementedException("TODO-FILL");
    public void Pause() => throw new NotImplementedException("TODO-FILL");
    public void Rewind(float currentTime) => throw new NotImplementedException("TODO-FILL");
    public void Reset() => throw new NotImplementedException("TODO-FILL");
    public void ResetAndPlay() => throw new NotImplementedException("TODO-FILL");
    public void Record(IVersionContext versionContext) => throw new NotImplementedException("TODO-FILL");
}
