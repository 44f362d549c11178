/*
 * Builds small maps through Play.Map, where the grid rows form the level and a trailing "path"
 * line places one moving object with a type, a mode (linear or loop) and grid points. Each test
 * then plays step strings and checks positions, parenting to the player, animator flags and
 * triggers, sounds and hits. Grid cell n maps to world n + 0.5, so cell 3 is x 3.5. Most expected
 * positions are traced from speeds of 0.01 units per frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Moving objects on paths, offline.</summary>
public class MovingTests
{
    /// <summary>
    /// Single throws if there is no object of the type or more than one, so each map must place
    /// exactly one.
    /// </summary>
    private static MovingObjects Moving(MovingObjects.movingObjectType type) =>
        Object.FindObjectsOfType<MovingObjects>().Single(m => m._movingObjectType == type);

    [Fact]
    public void BrownPlatformCarriesAStandingPlayerForwardAndGoesBackWithout()
    {
        var level = Play.Map(".*100", @"
#             #
#             #
#  P          #
#             #
###############
path brownPlatform linear 3,1 9,1");
        var platform = Moving(MovingObjects.movingObjectType.brownPlatform);
        var player = level.Player;
        Assert.Equal(platform.transform, player.transform.parent);
        Assert.True(platform.pathMovement.playerPresent);
        // The start cell centre 3.5 plus 100 frames at 0.01 units each gives an expected x of 4.5.
        Assert.Equal(3.5f + 100 * 0.01f, platform.transform.position.x, 1);
        Assert.True(platform.GetComponent<Animator>().GetBool("moving"));
        Assert.Equal(platform.transform.position.x, player.transform.position.x, 1);
        Play.Run(level, ".*550");
        // 650 frames would carry it past the end, so it must stop at 9.5 and stop animating.
        Assert.Equal(9.5f, platform.transform.position.x, 2);
        Assert.False(platform.GetComponent<Animator>().GetBool("moving"));
        // Walking right carries the player off the platform; without a rider the platform moves
        // back, below 9.3.
        Play.Run(level, "D*20 .*40");
        Assert.Null(player.transform.parent);
        Assert.False(platform.pathMovement.playerPresent);
        Assert.True(platform.transform.position.x < 9.3f);
    }

    [Fact]
    public void GreyPlatformLoopsByItself()
    {
        var level = Play.Map(".*250", @"
#        #
#  P     #
##########
path greyPlatform loop 3,4 5,4 5,6");
        var platform = Moving(MovingObjects.movingObjectType.greyPlatform);
        // After 250 frames at 0.01 the platform has covered about 2.5 units: the whole 2-unit
        // first leg and about half a unit up the second.
        Assert.Equal(5.5f, platform.transform.position.x, 3);
        Assert.Equal(4.5f + 0.49f, platform.transform.position.y, 1);
        Play.Run(level, ".*400");
        var back = platform.transform.position;
        Assert.True(back.x < 5.4f && back.y < 6.4f);
        // The closing leg from (5,6) back to (3,4) has slope 1, so x and y are equally far from
        // the start.
        Assert.Equal(back.x - 3.5f, back.y - 4.5f, 3);
        Play.Run(level, ".*60");
        Assert.Equal(4.5f, platform.transform.position.y, 3);
        Assert.True(platform.GetComponent<Animator>().GetBool("moving"));
    }

    [Fact]
    public void RockHeadSpeedsUpAndStrikesEachPoint()
    {
        var level = Play.Map(".*10", @"
#          #
#  P       #
############
path rockHead linear 2,5 8,5");
        var head = Moving(MovingObjects.movingObjectType.rockHead);
        // Speed starts at 0.01 and grows by 0.05 each frame, so ten frames move 0.01 + 0.06 + ...
        // + 0.46 = 2.35 units.
        Assert.Equal(2.5f + (1 + 6 + 11 + 16 + 21 + 26 + 31 + 36 + 41 + 46) / 100f, head.transform.position.x, 2);
        Play.Run(level, ".*10");
        Assert.Equal(new[] { "rightHit" }, head.GetComponent<Animator>().triggers);
        Assert.Equal(1, head.GetComponent<AudioSource>().timesPlayed);
        // The strike also moves the camera away from its resting position.
        Assert.NotEqual(new Vector3(6f, 1.5f, -10f), level.camera.transform.position);
        Play.Run(level, ".*20");
        Assert.Equal(new[] { "rightHit", "leftHit" }, head.GetComponent<Animator>().triggers);
    }

    [Fact]
    public void SawGoesAlongItsPathAndHitsThePlayer()
    {
        var level = Play.Map(".*300", @"
#          #
#  P       #
############
path saw linear 7,1 3,1");
        Assert.False(level.Player.hit);
        // The saw has moved 3 units in 300 frames at 0.01, from 7.5 to 4.5, one unit short of the
        // player's cell.
        Assert.Equal(7.5f - 3f, Moving(MovingObjects.movingObjectType.saw).transform.position.x, 2);
        Play.Run(level, ".*20");
        Assert.True(level.Player.hit);
    }

    [Fact]
    public void SpikedHeadWaitsStrikesAndGoesBack()
    {
        var level = Play.Map("D*15 .*100", @"
#              #
#              #
#              #
#              #
#              #
#  P           #
################
path spikedHead linear 10,5 5,5");
        var head = Moving(MovingObjects.movingObjectType.spikedHead);
        // The collider is 5 wide, the length of the path from cell 10 to cell 5.
        Assert.Equal(new Vector2(5f, 2.125f), head.GetComponent<BoxCollider2D>().size);
        Assert.Equal(new Vector2(10.5f, 5.5f), (Vector2)head.transform.position);
        // The head stays put until the jump brings the player into range.
        Play.Run(level, "Space .*25");
        Assert.True(head.pathMovement.playerPresent);
        Assert.Equal(new[] { "leftHit" }, head.GetComponent<Animator>().triggers);
        float x = head.transform.position.x;
        Assert.InRange(x, 5.5f, 7f);
        Play.Run(level, ".*10");
        // Over 10 frames it returns 1 unit, 0.1 per frame.
        Assert.Equal(x + 1f, head.transform.position.x, 3);
        Play.Run(level, ".*60");
        Assert.Equal(new Vector2(10.5f, 5.5f), (Vector2)head.transform.position);
        Assert.False(head.pathMovement.playerPresent);
    }

    [Fact]
    public void APlayerPinnedAgainstAWallIsCrushed()
    {
        var level = Play.Map(".*20", @"
############
#          #
#       P  #
############
path rockHead linear 2,1 9,1");
        // The rock head pushes the player into the wall at column 11, which counts as a hit.
        Assert.True(level.Player.hit);
        Assert.True(level.Player.animator.GetBool("Hitted"));
    }

    [Fact]
    public void DisplayedPathHasADotEveryHalfUnit()
    {
        Play.Map(".", "#P#\n###\npath saw loop 3,3 7,3 7,5");
        var points = Object.FindObjectOfType<PathMovement>().pathElements;
        // Dots fall every half unit and include both ends: the 4-unit leg gives 9, the 2-unit leg
        // gives 5, and the closing diagonal of about 4.47 units also gives 9.
        Assert.Equal(new[] { 9, 5, 9 }, points.Select(p => p.childCount));
    }
}
