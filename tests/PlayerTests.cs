using Xunit;

public class PlayerTests
{
    private const string Room = @"
#                  #
#                  #
#                  #
#  P               #
####################";

    [Fact]
    public void RunsRightThenLeftFacingTheWay()
    {
        var level = Play.Map("D*30", Room);
        var player = level.Player;
        Assert.True(player.transform.position.x > 6f);
        Assert.False(player.sprite.flipX);
        Play.Run(level, "A*20");
        Assert.True(player.sprite.flipX);
        Assert.Equal(-1f, player.checkObjects.transform.localScale.x);
        Assert.True(player.rigidbody2d.velocity.x < 0f);
    }
}
