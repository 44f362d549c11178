using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The offline character (PCSingle) on small maps.</summary>
public class PlayerTests
{
    private const string Room = @"
#                  #
#                  #
#  P               #
####################";

    [Fact]
    public void RunsRightThenLeftFacingTheWay()
    {
        var level = Play.Map("D*20", Room);
        var player = level.Player;
        Assert.True(player.transform.position.x > 5f);
        Assert.False(player.sprite.flipX);
        Assert.True(player.animator.GetBool("Move"));
        Play.Run(level, "A*20");
        Assert.True(player.sprite.flipX);
        Assert.Equal(-1f, player.checkObjects.transform.localScale.x);
        Assert.True(player.rigidbody2d.velocity.x < 0f);
    }

    [Fact]
    public void JumpsOnceInTheAirAndGetsItBackOnLanding()
    {
        var level = Play.Map("Space .*12", Room);
        var player = level.Player;
        Assert.True(player.jump);
        Play.Run(level, "Space");
        Assert.True(player.doubleJump);
        Assert.Equal(0, player.extraJumps);
        Assert.Equal(23f, player.rigidbody2d.velocity.y);
        Play.Run(level, ". Space");
        Assert.True(player.rigidbody2d.velocity.y < 21f);
        Play.Run(level, ".*60");
        Assert.True(player.grounded);
        Assert.Equal(1, player.extraJumps);
    }

    [Fact]
    public void GlidesDownAWallAndJumpsAwayFromIt()
    {
        var level = Play.Map("D*30 Space D*20", @"
#       ##
#       ##
#       ##
#       ##
#  P    ##
##########");
        var player = level.Player;
        Assert.True(player.wallGlide);
        Assert.Equal(-1.5f - 1.5696f, player.rigidbody2d.velocity.y, 2);
        float x = player.transform.position.x;
        Play.Run(level, "Space .*4");
        Assert.True(player.wallJump);
        Assert.True(player.rigidbody2d.velocity.x < 0f && player.rigidbody2d.velocity.y > 10f);
        Assert.True(player.transform.position.x < x - 0.5f);
    }

    [Fact]
    public void JumpsUpThroughAPlatformStandsOnItAndDropsThrough()
    {
        var level = Play.Map("Space .*40", @"
#        #
#  ===   #
#  P     #
##########");
        var player = level.Player;
        Assert.Equal(3.45f, player.transform.position.y, 2);
        Assert.True(player.grounded);
        Assert.False(player.ignorePlatformCollision);
        Play.Run(level, "S .*40");
        Assert.Equal(1.45f, player.transform.position.y, 2);
        Assert.False(player.goDown);

        // Down on ordinary ground drops through nothing, so the platform below the ledge still holds.
        var onGround = Play.Map("S D*15 .*40", @"
#           #
#  P        #
#####       #
#    ====== #
#           #
#############");
        Assert.False(onGround.Player.goDown);
        Assert.Equal(3.45f, onGround.Player.transform.position.y, 2);
    }

    [Fact]
    public void IceSlidesSandSlowsSwampSticks()
    {
        var ice = Play.Map("D*20 .*60", @"
#                        #
#  P                     #
##iiiiiiiiiiiiiiiiiiiiiii#");
        Assert.True(ice.Player.rigidbody2d.velocity.x > 1f);

        var sand = Play.Map("D*40", @"
#          #
#  P       #
##sssssssss#");
        Assert.Equal(3.3f, sand.Player.rigidbody2d.velocity.x, 2);

        var swamp = Play.Map("D*20", @"
#          #
#  P       #
##wwwwwwwww#");
        Assert.Equal(0f, swamp.Player.rigidbody2d.velocity.x);
        Assert.Equal(3.5f, swamp.Player.transform.position.x, 1);
        Assert.Equal("Default", swamp.Player.sprite.sortingLayerName);
    }

    [Fact]
    public void FallingOutReturnsToTheLastCheckpoint()
    {
        var level = Play.Map("D*40 .*120", @"
#               #
#  P   C        #
#########   #####");
        var checkpoint = RoomController.Instance.currentCheckpoint;
        Assert.Equal("Checkpoint(Clone)", checkpoint.name);
        Assert.Equal(checkpoint.transform.position.x, level.Player.rigidbody2d.position.x);
        Assert.True(level.Player.grounded);
        Assert.Equal(Quaternion.identity.z, level.Player.transform.rotation.z);
    }

    [Fact]
    public void TheFinishCompletesTheMap()
    {
        var level = Play.Map("D*30", @"
#          #
#  P    F  #
############");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.False(level.Player);
    }
}
