/*
 * Checks Sfx playback against audio files written into the resources folder. It covers effects
 * played on idle sources, looping menu music at 0.7 volume, mute flags kept across a reset, music
 * fading into a new clip, and the stop and resume block. StartSfx adds two effect sources before
 * Sfx, runs one frame and takes the third AudioSource as the music source. The tests depend on
 * that component order.
 */
using System.IO;
using UnityEngine;
using Xunit;
using bubbleraider;

public class SoundTests : EngineTest
{
    private AudioSource a, b, music;

    /// <summary>The scene's sound object: two effect sources, then Sfx (which adds the music source on Start).</summary>
    private Sfx StartSfx()
    {
        GameObject go = new GameObject("Sfx");
        a = go.AddComponent<AudioSource>();
        b = go.AddComponent<AudioSource>();
        Sfx sfx = go.AddComponent<Sfx>();
        EngineHost.RunFrames(1);
        // Index 2 follows the two effect sources added above.
        music = go.GetComponents<AudioSource>()[2];
        return sfx;
    }

    [Fact]
    public void effects_play_on_idle_sources_from_a_clip_cache_and_the_music_loops()
    {
        WriteResource("Audio/music_intromenu.wav", "x");
        string shoot = WriteResource("Audio/shoot.wav", "x");
        Sfx sfx = StartSfx();
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("music_intromenu", music.clip.name);
        Assert.Equal(0.7f, music.volume);

        sfx.playFile("shoot", 0.5f);
        // The file is deleted after the first play; the later plays of the same name must still
        // work, so the clip comes from a cache rather than disk.
        File.Delete(shoot);
        sfx.playFile("shoot");
        sfx.playFile("shoot", 0.9f);
        Assert.True(a.isPlaying && b.isPlaying);
        // Three plays on two sources: the first sets 0.5 and the second the default 1. The 0.9
        // play changes neither volume.
        Assert.Equal((0.5f, 1f), (a.volume, b.volume));

        // After 61 frames source a is idle again and takes the next effect at 0.3.
        EngineHost.RunFrames(61);
        sfx.playFile("shoot", 0.3f);
        Assert.True(a.isPlaying);
        Assert.Equal(0.3f, a.volume);
    }

    [Fact]
    public void Mute_flags_are_saved_and_read_back_on_the_next_start()
    {
        WriteResource("Audio/music_intromenu.wav", "x");
        WriteResource("Audio/shoot.wav", "x");
        Sfx sfx = StartSfx();
        sfx.muteSound(true);
        sfx.muteBackgroundMusic(true);
        Assert.Equal(0f, music.volume);

        // Reset and a fresh StartSfx must read both mute flags back from saved state.
        EngineHost.Reset();
        sfx = StartSfx();
        Assert.True(sfx.getIsSoundMute() && sfx.getIsBackgroundMute());
        // Muted music still plays, only at volume 0.
        Assert.True(music.isPlaying);
        Assert.Equal(0f, music.volume);
        sfx.playFile("shoot");
        Assert.False(a.isPlaying);

        sfx.muteSound(false);
        sfx.muteBackgroundMusic(false);
        EngineHost.Reset();
        sfx = StartSfx();
        Assert.False(sfx.getIsSoundMute() || sfx.getIsBackgroundMute());
        Assert.Equal(0.7f, music.volume);
    }

    [Fact]
    public void Music_fades_into_the_next_clip_and_stopping_blocks_all_audio_until_resumed()
    {
        WriteResource("Audio/music_intromenu.wav", "x");
        WriteResource("Audio/music_game.wav", "x");
        WriteResource("Audio/shoot.wav", "x");
        Sfx sfx = StartSfx();

        sfx.PlayBackgroundFile("music_game", true);
        EngineHost.RunFrames(20);
        Assert.Equal("music_intromenu", music.clip.name);
        // Twenty frames into the fade the old clip is still playing, its volume down from 0.7 to
        // between 0.3 and 0.4.
        Assert.InRange(music.volume, 0.3f, 0.4f);
        Assert.True(EngineHost.RunUntil(() => music.clip.name == "music_game"));
        Assert.True(music.isPlaying);
        EngineHost.RunFrames(60);
        Assert.Equal(0.7f, music.volume);

        sfx.StopAllAudio();
        sfx.playFile("shoot");
        sfx.PlayBackgroundFile("music_intromenu");
        // While stopped, neither the effect nor the music request starts anything. After resume
        // the clip is still music_game, so the request made while stopped did not take effect.
        Assert.False(music.isPlaying || a.isPlaying);
        sfx.ResumeAllAudio();
        Assert.True(music.isPlaying);
        Assert.Equal("music_game", music.clip.name);

        // Muted during a fade: the next clip comes in silent.
        sfx.PlayBackgroundFile("music_intromenu", true);
        EngineHost.RunFrames(20);
        sfx.muteBackgroundMusic(true);
        EngineHost.RunFrames(120);
        Assert.Equal(("music_intromenu", 0f), (music.clip.name, music.volume));
    }
}
