/*
 * Checks the UnityEvent hooks a skybox prefab can carry and the credits button's plushies. The
 * Hooks JSON puts hooks into a skybox that fire on arena start, next wave and door opening. The
 * credits tests press the button, advance frames and check the plushies, the death sequence and
 * the quit request.
 */
using System.Linq;
using UnityEngine;
using VolumetricSkyboxes.Components;
using Xunit;

public class EventsAndCreditsTests
{
    /// <summary>
    /// The three markers start inactive, and ids 2 to 4 are what the hook calls target. The two
    /// door hooks set the same marker to opposite states with priorities 5 and 1.
    /// </summary>
    private const string Hooks = """
        , { "id": 2, "type": "GameObject", "name": "StartMarker", "active": false }
        , { "id": 3, "type": "GameObject", "name": "WaveMarker", "active": false }
        , { "id": 4, "type": "GameObject", "name": "DoorMarker", "active": false }
        , { "type": "GameObject", "name": "Hooks", "components": [
            { "type": "VolumetricSkyboxes.OnCybergrindStart", "fields": { "onCybergrindStart": { "calls": [ { "target": 2, "method": "SetActive", "argument": true } ] } } },
            { "type": "VolumetricSkyboxes.OnNextWave", "fields": { "onNextWave": { "calls": [ { "target": 3, "method": "SetActive", "argument": true } ] } } },
            { "type": "VolumetricSkyboxes.OnDoorsOpen", "fields": { "priority": 5, "onSceneLoad": { "calls": [ { "target": 4, "method": "SetActive", "argument": false } ] } } },
            { "type": "VolumetricSkyboxes.OnDoorsOpen", "fields": { "priority": 1, "onSceneLoad": { "calls": [ { "target": 4, "method": "SetActive", "argument": true } ] } } } ] }
        """;

    [Fact]
    public void SkyboxHooksRunOnArenaStartWavesAndDoorsInPriorityOrder()
    {
        Game.NewGame();
        Game.SkyboxFile("Sky", Hooks);
        Game.Load();
        Game.Toggle();
        // Sending OnTriggerEnter with the player's collider starts the arena, which must fire the
        // start hook and show the score panel.
        Game.Find<EndlessGrid>().SendMessage("OnTriggerEnter", Game.Find<Collider>("Player"));
        Assert.True(Game.Named("StartMarker").activeSelf);
        Assert.True(Game.Named("ScorePanel").activeSelf);
        // Reset so the check below shows the wave hook, not an earlier activation.
        Game.Named("WaveMarker").SetActive(false);
        Game.Find<EndlessGrid>().NextWave();
        Assert.True(Game.Named("WaveMarker").activeSelf);

        // The marker is already on, so only the priority 5 call, which turns it off, is visible.
        // It must not have run after 40 frames and must have run by 60.
        Game.Named("FinalDoorOpener").SetActive(true);
        Game.Named("DoorMarker").SetActive(true);
        Engine.RunFrames(40);
        Assert.True(Game.Named("DoorMarker").activeSelf);
        Engine.RunFrames(20);
        Assert.False(Game.Named("DoorMarker").activeSelf);
    }

    [Fact]
    public void CreditsSpawnPlushiesThenEndTheGameOnTheTwelfthPress()
    {
        Game.NewGame();
        Game.Load();
        Vector3 player = NewMovement.Instance.transform.position;
        Game.Click("CreditsButton");
        Engine.RunFrames(1);
        ExplodeUponContact[] plushies = Object.FindObjectsOfType<ExplodeUponContact>();
        Assert.Equal(3, plushies.Length);
        Assert.All(plushies, p => Assert.True((p.transform.position - player).magnitude < 2));

        // Eleven more presses make twelve. The death sequence must appear between frames 50 and 60
        // after them, and the quit request between 60 and 160. The static flag is reset so later
        // tests do not see it.
        for (int i = 0; i < 11; i++)
            Game.Click("CreditsButton");
        Engine.RunFrames(50);
        Assert.False(NewMovement.Instance.deathSequence.gameObject.activeSelf);
        Engine.RunFrames(10);
        Assert.True(NewMovement.Instance.deathSequence.gameObject.activeSelf);
        Assert.False(Application.quitRequested);
        Engine.RunFrames(100);
        Assert.True(Application.quitRequested);
        Application.quitRequested = false;
    }

    [Fact]
    public void ThrownPlushieExplodesOnEnvironmentOnlyAfterItsThrows()
    {
        Game.NewGame();
        Game.Load();
        Game.Click("CreditsButton");
        ExplodeUponContact plushie = Object.FindObjectsOfType<ExplodeUponContact>().First();
        // One upward floor contact is used for both hits. After the first throw, child 0 stays
        // active; after the second it is hidden and Explosion exists, and both objects are gone
        // within 51 frames.
        var hit = new Collision { contacts = [new ContactPoint { otherCollider = Game.Find<Collider>("Floor"), normal = Vector3.up }] };
        plushie.Throw();
        plushie.SendMessage("OnCollisionEnter", hit);
        Assert.True(plushie.transform.GetChild(0).gameObject.activeSelf);

        plushie.Throw();
        plushie.SendMessage("OnCollisionEnter", hit);
        Assert.False(plushie.transform.GetChild(0).gameObject.activeSelf);
        GameObject explosion = Game.Named("Explosion");
        Engine.RunFrames(51);
        Assert.True(plushie == null && explosion == null);
    }
}
