/*
 * Plays maps with a nickname, so the level uses PCMultiplayer with a PhotonView, NetworkManager
 * and RoomController. Tests cover spawning with a nickname and a period of undying, respawning at
 * the checkpoint after a fall, finishing through the finish, pausing with Escape, scene-owned path
 * objects, and the order of fields in OnPhotonSerializeView.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>PCMultiplayer and the room in the Photon stand-in's local room.</summary>
public class OnlineTests
{
    /// <summary>
    /// P starts at column 3, C is the checkpoint at 6 and F the finish at 13. The floor gap at
    /// columns 7 to 9 is where the player falls out, and the grey platform loops over it.
    /// </summary>
    private const string Map = @"
#                #
#  P  C      F   #
#######   ########
path greyPlatform loop 9,4 13,4";

    [Fact]
    public void SpawnsAtTheCheckpointUndyingForTwoSecondsWithItsNickname()
    {
        // The final true shows the nickname label; without it, as for Bob below, the text is set
        // but the label is hidden.
        var level = Play.Map(".", Map, "Ann", true);
        var player = level.Player;
        Assert.IsType<PCMultiplayer>(player);
        Assert.True(player.photonView.IsMine);
        Assert.Equal(new Vector2(3.5f, 1.5f), (Vector2)level.start.transform.position);
        Assert.Equal(3.5f, player.transform.position.x);
        Assert.True(player.spawned && player.undying);
        Assert.Equal(new[] { player }, NetworkManager.Instance.players);
        Assert.Equal("Ann", player.nicknameText.text);
        Assert.True(player.nicknameText.gameObject.activeSelf);
        // The label floats 1.294 units above the player.
        Assert.Equal(player.transform.position.y + 1.294f, player.nicknameText.transform.position.y, 3);
        Play.Run(level, ".*100");
        Assert.False(player.undying);

        var hidden = Play.Map(".", Map, "Bob");
        Assert.Equal("Bob", hidden.Player.nicknameText.text);
        Assert.False(hidden.Player.nicknameText.gameObject.activeSelf);
    }

    [Fact]
    public void FallingOutSpawnsANewPlayerAtTheCheckpoint()
    {
        var level = Play.Map("D*25", Map, "Ann");
        var first = level.Player;
        Assert.Equal("Checkpoint(Clone)", RoomController.Instance.currentCheckpoint.name);
        // Walking on into the gap and waiting makes the player fall out; the first object is then
        // destroyed.
        Play.Run(level, "D*10 .*90");
        Assert.False(first);
        var second = level.Player;
        Assert.Single(Object.FindObjectsOfType<PlayerController>());
        // The new player appears at the checkpoint, x 6.5, with a fresh view id.
        Assert.Equal(6.5f, second.transform.position.x);
        Assert.True(second.undying);
        Assert.NotEqual(first.GetComponent<PhotonView>().ViewID, second.photonView.ViewID);
    }

    [Fact]
    public void TheFinishCompletesTheMapThroughItsRpc()
    {
        // Walk to the gap, jump over it, and reach the finish; completing the map loads the Menu
        // scene.
        Play.Map("D*25 Space D*50", Map, "Ann");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EscapePausesTheRoomUntilPressedAgain()
    {
        // Escape is pressed mid-jump, so the player is still above 2.
        var level = Play.Map(". Space .*3 Escape", Map, "Ann");
        var player = level.Player;
        var platform = Object.FindObjectOfType<MovingObjects>();
        Assert.True(NetworkManager.Instance.pause);
        Assert.True(player.transform.position.y > 2f);
        Play.Run(level, "D*30");
        Assert.Equal(3.5f, player.transform.position.x);
        // While paused the walking input is ignored (x stays 3.5), but the player still falls to
        // the floor.
        Assert.Equal(1.45f, player.transform.position.y, 2);
        float x = platform.transform.position.x;
        Play.Run(level, ".*10");
        Assert.Equal(x, platform.transform.position.x);
        // The platform does not move and its animator is switched off during the pause.
        Assert.False(platform.GetComponent<Animator>().enabled);
        Play.Run(level, "Escape D*10");
        Assert.False(NetworkManager.Instance.pause);
        Assert.True(platform.transform.position.x > x);
        Assert.True(player.transform.position.x > 3.6f);
    }

    [Fact]
    public void PathsMakeTheirObjectsAsSceneObjects()
    {
        Play.Map(".*10", Map, "Ann");
        var platform = Object.FindObjectOfType<MovingObjects>();
        var view = platform.GetComponent<PhotonView>();
        Assert.Null(view.Owner);
        Assert.True(view.IsMine);
        // The path object has no owner, yet the local client controls it and it has a view id.
        Assert.True(view.ViewID > 0);
        Assert.Equal(platform.pathMovement.transform, platform.transform.parent);
        // Ten frames at 0.01 from the start cell centre 9.5.
        Assert.Equal(9.5f + 0.1f, platform.transform.position.x, 3);
    }

    [Fact]
    public void PlayerAndFireWriteAndReadTheirStateInTheSameOrder()
    {
        var level = new Level("#P f#\n#####", "Ann");
        Play.Run(level, ".");
        var player = (PCMultiplayer)level.Player;
        player.grounded = true;
        player.isDirectionLeft = false;
        player.ignorePlatformCollision = true;
        var written = new PhotonStream(true, null);
        player.OnPhotonSerializeView(written, default);
        player.grounded = player.ignorePlatformCollision = false;
        player.isDirectionLeft = true;
        // The fields are flipped before reading, so only a read in the written order restores the
        // written values.
        player.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), default);
        Assert.True(player.grounded && player.ignorePlatformCollision && !player.isDirectionLeft);

        var fire = Object.FindObjectOfType<Fire>();
        // Both values are tried, so a field that was not written or read back would fail one of
        // the two rounds.
        foreach (var contact in new[] { false, true })
        {
            fire.contact = contact;
            var stream = new PhotonStream(true, null);
            fire.OnPhotonSerializeView(stream, default);
            fire.contact = !contact;
            fire.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), default);
            Assert.Equal(contact, fire.contact);
        }
    }
}
