using System;

/// <summary>
/// A clip processing that the player previews and the recorder records.
/// </summary>
public interface IRecordable
{
    event Action RecordingFinished;
    event Action OnPlaybackComplete;
    event Action<float> OnProgress;

    float ClipTime { get; }

    void Play();
    void Pause();
    void Rewind(float currentTime);
    void Reset();
    void ResetAndPlay();
    void Record(IVersionContext versionContext);
}
