using System.Collections.Generic;

/// <summary>
/// Plays TrackStreams: a stream whose current track ends by itself moves on to the next one, and
/// is dropped once past its last track.
/// </summary>
public class AudioStreamSystem : AudioSystem
{
    private List<TrackStream> _streams = new List<TrackStream>();


    public void Play(TrackStream stream)
    {
        if (_streams.Contains(stream) == false)
            _streams.Add(stream);
        if (stream.selectTrack != null)
            stream.selectTrack.Play();
    }


    public void Stop(TrackStream stream)
    {
        _streams.Remove(stream);
        if (stream.selectTrack != null)
            stream.selectTrack.Stop();
    }


    public void Pause(TrackStream stream)
    {
        if (stream.selectTrack != null)
            stream.selectTrack.Pause();
    }


    protected override void Update()
    {
        base.Update();

        for (int i = 0; i < _streams.Count; i++)
        {
            TrackStream stream = _streams[i];
            if (stream.isStop) {
                stream.Next();
                if (stream.nTrack >= stream.Count)
                    _streams.RemoveAt(i--);
            }
        }
    }
}
