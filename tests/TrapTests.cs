using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level's traps, offline.</summary>
public class TrapTests
{
    private static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    [Fact]
    public void SpikesKnockThePlayerBackShakeTheCameraAndSound()
    {
        var level = Play.Map("D*20", @"
#          #
#  P  ^    #
############");
        var player = level.Player;
        Assert.True(player.hit);
        Assert.True(player.animator.GetBool("Hitted"));
        Assert.Contains("Hit", player.animator.triggers);
        Assert.True(player.rigidbody2d.velocity.x < 0f);
        Assert.Equal(1, player.audioSource.timesPlayed);
        Assert.NotEqual(0f, player.transform.eulerAngles.z);
        Assert.NotEqual(level.camera.transform.position, new Vector3(6f, 1.5f, -10f));
        Play.Run(level, ".*30");
        Assert.Equal(new Vector3(6f, 1.5f, -10f), level.camera.transform.position);
        Assert.Equal(1, player.audioSource.timesPlayed);
    }

    [Fact]
    public void TrampolineLaunchesALandingPlayer()
    {
        var level = Play.Map(".*13", @"
#      #
#  P   #
#      #
#  T   #
########");
        var player = level.Player;
        var trampoline = Find<Trampoline>();
        Assert.True(player.trampolineJump);
        Assert.True(player.rigidbody2d.velocity.y > 25f);
        Assert.Equal(player.extraJumpsValue, player.extraJumps);
        Assert.Equal(new[] { "Activated" }, trampoline.GetComponent<Animator>().triggers);
        Assert.Equal(1, trampoline.GetComponent<AudioSource>().timesPlayed);
    }

    [Fact]
    public void SpikedBallsTurnOrSwingAndHit()
    {
        var level = Play.Map(".*80", @"
#                 #
#   O       o     #
#                 #
#                 #
#  P              #
###################");
        var balls = Object.FindObjectsOfType<SpikedBall>();
        var full = balls.Single(b => b.type == SpikedBall.Type.full);
        var half = balls.Single(b => b.type == SpikedBall.Type.half);
        Assert.Equal(240f, full.transform.eulerAngles.z, 1);
        float swing = half.transform.rotation.z;
        Assert.InRange(swing, -0.53f, 0.53f);
        Assert.Equal(6, full.transform.childCount - 1);
        Play.Run(level, ".*5");
        Assert.NotEqual(swing, half.transform.rotation.z);

        var hit = Play.Map(".", @"
#        #
#   O    #
#        #
#        #
#   P    #
##########");
        Assert.True(hit.Player.hit);
    }

    [Fact]
    public void FireIsOnOnlyWhileAPlayerIsInIt()
    {
        var level = Play.Map("D*15", @"
#           #
#  P f      #
#############");
        var fire = Find<Fire>();
        Assert.True(fire.contact);
        Assert.True(fire.GetComponent<Animator>().GetBool("Contact"));
        Assert.Equal(1, fire.GetComponent<AudioSource>().timesPlayed);
        Play.Run(level, "D*20");
        Assert.False(fire.contact);
        Assert.False(fire.GetComponent<Animator>().GetBool("Contact"));
    }

    [Fact]
    public void FallingPlatformHoversFallsAfterATouchAndClimbsBack()
    {
        var level = Play.Map(".*90", @"
#          #
#   P      #
#   X   X  #
#          #
############");
        var platforms = Object.FindObjectsOfType<FallingPlatform>();
        var alone = platforms.Single(p => p.transform.position.x > 8f);
        var touched = platforms.Single(p => p != alone);
        Assert.InRange(alone.transform.position.y, 2.5f - 0.34f, 2.5f + 0.34f);
        Assert.Empty(alone.GetComponent<Animator>().triggers);
        Assert.Equal(new[] { "Contact" }, touched.GetComponent<Animator>().triggers);
        Assert.Equal(1, touched.GetComponent<AudioSource>().timesPlayed);
        Play.Run(level, ".*90");
        Assert.True(touched.transform.position.y < -30f);
        Assert.False(touched.GetComponent<BoxCollider2D>().enabled);
        Play.Run(level, ".*500");
        Assert.True(touched.GetComponent<BoxCollider2D>().enabled);
        Assert.True(touched.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.InRange(touched.transform.position.y, 2.5f - 0.34f, 2.5f + 0.34f);
    }

    private const string Fans = @"
###########
#         #
#         #
#  P A  < #
###########";

    [Fact]
    public void FanAlternatesAndBlowsOnlyWhileOn()
    {
        var level = Play.Map("D*12 .*180", Fans);
        var player = level.Player;
        var fan = Object.FindObjectsOfType<Fan>().Single(f => f.transform.eulerAngles.z == 0f);
        Assert.Equal("Off", fan.GetComponent<Animator>().state);
        Assert.Equal(1.45f, player.transform.position.y, 2);
        Assert.False(player.inFanV);
        Play.Run(level, ".*30");
        Assert.Equal("On", fan.GetComponent<Animator>().state);
        Assert.True(fan.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.True(player.inFanV);
        Assert.Equal(3.55f, player.transform.position.y, 2);
        Play.Run(level, ".*200");
        Assert.Equal("Off", fan.GetComponent<Animator>().state);
        Assert.False(player.inFanV);
        Assert.Equal(1.45f, player.transform.position.y, 2);
    }

    [Fact]
    public void SideFanPushesThePlayerAndLetsGoWhenItLeaves()
    {
        var level = Play.Map(".*210", Fans.Replace(" A ", "   "));
        var player = level.Player;
        Assert.True(player.inFanH);
        Assert.True(player.transform.position.x < 3f);
        Play.Run(level, "Space .*10");
        Assert.False(player.inFanH);
    }

    [Fact]
    public void FanTurnedByAPositiveAngleBlowsTheWayItFaces()
    {
        var level = new Level(@"
###########
#    v    #
#         #
#         #
#  P      #
###########");
        var fan = Object.FindObjectOfType<Fan>();
        fan.transform.eulerAngles = new Vector3(0f, 0f, 180f);
        fan.activeWithStart = true;
        Play.Run(level, "D*12 Space .*10");
        Assert.True(level.Player.inFanV);
        Assert.True(level.Player.transform.position.y < 2f);

        var side = new Level(Fans.Replace("P A  <", "> P   "));
        Object.FindObjectOfType<Fan>().transform.eulerAngles = new Vector3(0f, 0f, 270f);
        Play.Run(side, ".*210");
        Assert.True(side.Player.inFanH);
        Assert.True(side.Player.transform.position.x > 5.6f);
    }

    [Fact]
    public void FanActiveWithStartBlowsInItsFirstPeriod()
    {
        var level = new Level(Fans);
        Object.FindObjectsOfType<Fan>().Single(f => f.transform.eulerAngles.z == 0f).activeWithStart = true;
        Play.Run(level, "D*12 .*30");
        Assert.True(level.Player.inFanV);
        Assert.True(level.Player.transform.position.y > 3f);
    }
}
