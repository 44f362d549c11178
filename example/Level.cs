/*
 * Turns a text map into a playable scene and then drives it frame by frame. The constructor builds
 * every prefab in code first, then maps grid cells bottom-up into world cells and adds the path
 * lines. Last it adds the room and either the single player or the online objects, which read the
 * prefabs and start point made before them. Run feeds the key sets from Frames to Host.Step one
 * frame at a time. After each frame, Events logs changes of checkpoint, scene, sound count and
 * camera position, and every tenth frame Report logs the player and each watched object whose
 * description changed. Draw renders the grid with the player's cell marked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part for a level: builds the prefabs in code, reads a text map into the scene the
/// scripts expect, then feeds keys, steps frames and prints what happens.
/// </summary>
public class Level
{
    /// <summary>
    /// Rows of the map above its first "path " line, with blank lines dropped; index 0 is the top
    /// row, so a row's world y is grid.Length - 1 - row.
    /// </summary>
    public readonly string[] grid;
    /// <summary>
    /// Filled by Prefab; moving objects are keyed by their enum member name, which path lines must
    /// use as TYPE.
    /// </summary>
    public readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    public Camera camera;
    public GameObject start;
    private readonly bool online;
    /// <summary>
    /// One counter for the PhotonView IDs handed out by Networked and Place, so IDs stay distinct
    /// within the level; the first is 1.
    /// </summary>
    private int viewId;

    /// <summary>
    /// Searched anew on each read; null while no PlayerController exists.
    /// </summary>
    public PlayerController Player => Object.FindObjectOfType<PlayerController>();

    /// <param name="map">Grid lines (bottom line is y = 0), then "path TYPE linear|loop x,y ..." lines.</param>
    public Level(string map, string nickname = null, bool nicknames = false)
    {
        var lines = map.Replace("\r", "").Split('\n');
        // TakeWhile stops at the first path line, so grid text after it is not part of the grid;
        // blank lines are removed rather than counted as rows.
        grid = lines.TakeWhile(l => !l.StartsWith("path ")).Where(l => l.Trim().Length > 0).ToArray();
        online = nickname != null;
        Host.Reset("Level");
        if (online)
        {
            PhotonNetwork.NickName = nickname;
            // With OfflineMode set, PUN runs a local room without a server, so the RPCs and
            // PhotonNetwork.Instantiate used online still run here.
            PhotonNetwork.OfflineMode = true;
        }
        // Prefabs come first because Place and Path instantiate from the dictionary.
        BuildPrefabs();

        camera = new GameObject("Main Camera").AddComponent<Camera>();
        // Centres the view on the map: a map 20 wide with 10 rows gives (10, 5, -10). The widest
        // row counts, since rows may differ in length; an empty grid makes Max throw.
        camera.transform.position = new Vector3(grid.Max(l => l.Length) / 2f, grid.Length / 2f, -10f);
        camera.gameObject.AddComponent<CameraShake>();
        new GameObject("Audio Listener").AddComponent<AudioListener>();
        var platform = new GameObject("Platform") { tag = "Platform", layer = LayerMask.NameToLayer("Platform") };
        // Registered before placing, so every '=' tile joins this object and a Platform object
        // exists even when the map has no '='.
        composites['='] = platform;
        platform.AddComponent<CompositeCollider2D>();

        for (int row = 0; row < grid.Length; row++)
            for (int x = 0; x < grid[row].Length; x++)
                Place(grid[row][x], x, grid.Length - 1 - row, platform);
        // Path lines are taken from all lines, wherever they sit.
        foreach (var line in lines.Where(l => l.StartsWith("path ")))
            Path(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));

        var room = new GameObject("RoomController");
        Networked(room);
        // The room is made before the player or NetworkManager, whose spawning reads
        // RoomController.Instance.currentCheckpoint; start is still null if the map has no P.
        room.AddComponent<RoomController>().currentCheckpoint = start;
        if (!online)
        {
            // start must be set here, so an offline map needs a P cell.
            Object.Instantiate(prefabs["Player"], start.transform.position, Quaternion.identity);
            return;
        }
        var settings = new GameObject("Settings");
        var toggle = settings.AddComponent<Toggle>();
        toggle.isOn = nicknames;
        // The toggle carries the nicknames flag into SettingsManager.tNicknames.
        settings.AddComponent<SettingsManager>().tNicknames = toggle;
        var manager = new GameObject("NetworkManager");
        Networked(manager);
        // NetworkManager.Start spawns by playerPrefab.name through PhotonNetwork.Instantiate,
        // which finds the prefab cached under "Player" in BuildPrefabs.
        manager.AddComponent<NetworkManager>().playerPrefab = prefabs["Player"];
    }

    private void Networked(GameObject go)
    {
        // Offline nothing is added, so scripts find no PhotonView.
        if (online) go.AddComponent<PhotonView>().ViewID = ++viewId;
    }

    private static readonly Dictionary<char, string> pieces = new Dictionary<char, string>
    {
        ['C'] = "Checkpoint", ['F'] = "Finish", ['^'] = "Spikes", ['T'] = "Trampoline", ['O'] = "SpikedBall",
        ['o'] = "SpikedBallHalf", ['f'] = "Fire", ['X'] = "FallingPlatform", ['A'] = "Fan", ['<'] = "Fan", ['>'] = "Fan", ['v'] = "Fan",
    };
    /// <summary>
    /// Z angles for the four fan characters: +90 turns the fan's up side to the left, -90 to the
    /// right, -180 down.
    /// </summary>
    private static readonly Dictionary<char, float> fanAngles = new Dictionary<char, float> { ['A'] = 0f, ['<'] = 90f, ['>'] = -90f, ['v'] = -180f };

    /// <summary>
    /// Ground kinds and their tags; '#' stays Untagged and its object is named Ground.
    /// </summary>
    private static readonly Dictionary<char, string> grounds = new Dictionary<char, string> { ['#'] = "Untagged", ['i'] = "Ice", ['s'] = "Sand", ['w'] = "Swamp" };
    /// <summary>
    /// One collider owner per tile character, shared by every tile of that character.
    /// </summary>
    private readonly Dictionary<char, GameObject> composites = new Dictionary<char, GameObject>();

    private void Place(char c, int x, int y, GameObject platform)
    {
        // Cell centre: cell (2, 0) sits at (2.5, 0.5). A character found in no table, such as a
        // space, places nothing.
        var at = new Vector3(x + 0.5f, y + 0.5f, 0f);
        if (grounds.TryGetValue(c, out var tag) || c == '=')
        {
            // Each kind of ground is one tilemap: a composite of its cells.
            if (!composites.TryGetValue(c, out var owner))
            {
                owner = c == '=' ? platform : new GameObject(tag == "Untagged" ? "Ground" : tag) { tag = tag, layer = LayerMask.NameToLayer("Ground") };
                owner.AddComponent<CompositeCollider2D>();
                composites[c] = owner;
            }
            // Child puts the tile at the owner's origin; the world position is set just after.
            var part = Child(owner, "Tile", 0f, 0f);
            part.layer = owner.layer;
            part.transform.position = at;
            // A '=' tile is a ledge: height 0.25 at offset 0.375 spans 0.25 to 0.5 above the cell
            // centre, the top quarter of the cell. usedByComposite merges the box into the owner's
            // CompositeCollider2D.
            Box(part, 1f, c == '=' ? 0.25f : 1f, false, 0f, c == '=' ? 0.375f : 0f).usedByComposite = true;
        }
        else if (c == 'P')
        {
            // Each P replaces start, so the last P in reading order (top row first, left to right)
            // wins; earlier Start objects stay in the scene.
            start = new GameObject("Start");
            start.transform.position = at;
        }
        else if (pieces.TryGetValue(c, out var piece))
        {
            var go = Object.Instantiate(prefabs[piece], at, Quaternion.identity);
            if (fanAngles.TryGetValue(c, out var angle)) go.transform.eulerAngles = new Vector3(0f, 0f, angle);
            // Only prefabs given a PhotonView in BuildPrefabs get an ID here: online, the
            // trampoline, fire and falling platform.
            if (go.GetComponent<PhotonView>()) go.GetComponent<PhotonView>().ViewID = ++viewId;
        }
    }

    private void Path(string[] words)
    {
        // Words after "path TYPE MODE" are "x,y" cells, shifted to cell centres as in Place: "path
        // saw loop 2,3 6,3" gives (2.5, 3.5) and (6.5, 3.5). At least one point is needed, since
        // points[0] is read.
        var points = words.Skip(3).Select(p => p.Split(',').Select(float.Parse).ToArray()).Select(p => new Vector3(p[0] + 0.5f, p[1] + 0.5f, 0f)).ToList();
        var path = new GameObject("Path " + words[1]);
        path.transform.position = points[0];
        // One child per point, in order, placed at world positions.
        for (int i = 0; i < points.Count; i++) Child(path, "Point " + i, 0f, 0f).transform.position = points[i];
        Networked(path);
        var movement = path.AddComponent<PathMovement>();
        movement.movingObject = prefabs[words[1]];
        // Serialize parses the mode word into the field's enum, so it must match a member name
        // exactly.
        Serialize(movement, "pathType", words[2]);
        Serialize(movement, "displayPath", true);
    }

    /// <summary>Sets a [SerializeField] private field, as Unity's serializer does from the scene.</summary>
    public static void Serialize(object target, string field, object value)
    {
        // Looked up on the runtime type, public or not; a name that is not found leaves f null,
        // and the next line throws.
        var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A string given for an enum field is parsed by member name; any other value is set as is.
        f.SetValue(target, f.FieldType.IsEnum && value is string s ? Enum.Parse(f.FieldType, s) : value);
    }

    private static GameObject Child(GameObject parent, string name, float x, float y)
    {
        var go = new GameObject(name);
        // Passing false keeps local values, so the local position set next is relative to the
        // parent.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    private static BoxCollider2D Box(GameObject go, float width, float height, bool trigger, float x = 0f, float y = 0f)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.offset = new Vector2(x, y);
        box.isTrigger = trigger;
        return box;
    }

    private GameObject Prefab(string name, string tag = "Untagged", string layer = "Default", params (string, string)[] events)
    {
        var go = GameObject.Prefab(name);
        go.tag = tag;
        go.layer = LayerMask.NameToLayer(layer);
        if (events.Length > 0)
        {
            go.AddComponent<AudioSource>().clip = new AudioClip();
            // The Animator sends the paired message to the object when the named state, trigger or
            // bool is entered; for example, the trampoline's "Activated" trigger sends JumpSound.
            go.AddComponent<Animator>().events = events.ToDictionary(e => e.Item1, e => e.Item2);
        }
        // A later call with the same name replaces the entry.
        return prefabs[name] = go;
    }

    private void BuildPrefabs()
    {
        var player = Prefab("Player", "Player", "Player");
        player.AddComponent<SpriteRenderer>().sortingLayerName = "Player";
        player.AddComponent<Rigidbody2D>().gravityScale = 8f;
        // Box 0.8 by 0.9, so half extents are 0.4 and 0.45; the check points below are placed
        // against these.
        Box(player, 0.8f, 0.9f, false);
        player.AddComponent<Animator>();
        player.AddComponent<AudioSource>();
        if (online) player.AddComponent<PhotonView>();
        PlayerController pc = online ? (PlayerController)player.AddComponent<PCMultiplayer>() : player.AddComponent<PCSingle>();
        // At -0.45, the bottom edge of the box.
        pc.groundCheck = Child(player, "GroundCheck", 0f, -0.45f).transform;
        pc.platformCheck = Child(player, "PlatformCheck", 0f, -0.45f).transform;
        pc.playerCheck = Child(player, "PlayerCheck", 0f, 0.7f).transform;
        pc.checkObjects = Child(player, "CheckObjects", 0f, 0f);
        // At 0.42, just past the box's right edge at 0.4, and it moves with CheckObjects.
        pc.wallCheck = Child(pc.checkObjects, "WallCheck", 0.42f, 0f).transform;
        var rays = Child(player, "RaycastCheck", 0f, 0f);
        pc.raycastCheck = rays.transform;
        // The ray points sit inside the box: side points at x ±0.35, top and bottom points at y
        // ±0.4.
        pc.leftTopTransform = Child(rays, "LeftTop", -0.35f, 0.3f).transform;
        pc.leftDownTransform = Child(rays, "LeftDown", -0.35f, -0.3f).transform;
        pc.rightTopTransform = Child(rays, "RightTop", 0.35f, 0.3f).transform;
        pc.rightDownTransform = Child(rays, "RightDown", 0.35f, -0.3f).transform;
        pc.topLeftTransform = Child(rays, "TopLeft", -0.3f, 0.4f).transform;
        pc.topRightTransform = Child(rays, "TopRight", 0.3f, 0.4f).transform;
        pc.downLeftTransform = Child(rays, "DownLeft", -0.3f, -0.4f).transform;
        pc.downRightTransform = Child(rays, "DownRight", 0.3f, -0.4f).transform;
        pc.nicknameText = Child(player, "Nickname", 0f, 1.3f).AddComponent<TextMeshPro>();
        // Ground includes platforms, while walls are Ground only.
        pc.whatIsGround = LayerMask.GetMask("Ground", "Platform");
        pc.whatIsWall = LayerMask.GetMask("Ground");
        pc.whatIsPlatform = LayerMask.GetMask("Platform");
        pc.whatIsPlayer = LayerMask.GetMask("Player");
        // Online spawning looks the prefab up by name in PUN's prefab pool cache.
        if (online) PhotonNetwork.PrefabPool.ResourceCache["Player"] = player;

        Box(Prefab("Checkpoint", "Checkpoint"), 1f, 1f, true);
        Box(Prefab("Finish", "Finish"), 1f, 1f, true);
        var spikes = Prefab("Spikes");
        // 1 by 0.5 at offset -0.25 fills the lower half of the cell.
        Box(spikes, 1f, 0.5f, true, 0f, -0.25f);
        spikes.AddComponent<Trap>();

        var trampoline = Prefab("Trampoline", "Untagged", "Default", ("Activated", "JumpSound"));
        Box(trampoline, 1f, 0.5f, false, 0f, -0.25f);
        trampoline.AddComponent<Trampoline>();

        var chain = Prefab("Chain");
        chain.AddComponent<SpriteRenderer>();
        // Both spiked ball kinds share the one Chain prefab.
        foreach (var (name, type) in new[] { ("SpikedBall", SpikedBall.Type.full), ("SpikedBallHalf", SpikedBall.Type.half) })
        {
            var pivot = Prefab(name);
            // The ball hangs 2.5 below the pivot the prefab is placed at, and the trigger and Trap
            // sit on the ball.
            var ball = Child(pivot, "Ball", 0f, -2.5f);
            Box(ball, 0.9f, 0.9f, true);
            ball.AddComponent<Trap>();
            var spikedBall = pivot.AddComponent<SpikedBall>();
            spikedBall.type = type;
            spikedBall.ball = ball.transform;
            spikedBall.chain = chain;
        }

        var fire = Prefab("Fire", "Untagged", "Default", ("Contact", "playSound"));
        Box(fire, 1f, 1f, true);
        fire.AddComponent<Fire>();

        // On the Ground layer, so it falls within both whatIsGround and whatIsWall.
        var falling = Prefab("FallingPlatform", "Untagged", "Ground", ("Contact", "audioSourcePlay"));
        Box(falling, 1f, 0.5f, false);
        Child(falling, "Particles", 0f, -0.3f).AddComponent<ParticleSystem>();
        falling.AddComponent<FallingPlatform>();

        var fan = Prefab("Fan", "Untagged", "Default", ("On", "audioSourcePlay"));
        Box(fan, 1.44f, 1f, true);
        Child(fan, "Particles", 0f, 0.5f).AddComponent<ParticleSystem>();
        fan.AddComponent<Fan>();
        // Only these three get a PhotonView; Place then gives their instances view IDs.
        if (online)
            foreach (var networked in new[] { trampoline, fire, falling }) networked.AddComponent<PhotonView>();

        var dot = Prefab("PathDot");
        dot.AddComponent<SpriteRenderer>();
        var hits = new[] { ("leftHit", "HeadAction"), ("topHit", "HeadAction"), ("rightHit", "HeadAction"), ("bottomHit", "HeadAction") };
        // One prefab per enum member, named by its ToString.
        foreach (MovingObjects.movingObjectType type in Enum.GetValues(typeof(MovingObjects.movingObjectType)))
        {
            bool platform = type == MovingObjects.movingObjectType.brownPlatform || type == MovingObjects.movingObjectType.greyPlatform;
            var go = Prefab(type.ToString(), platform ? "MovingPlatform" : type == MovingObjects.movingObjectType.rockHead ? "rockHead" : "Untagged",
                platform ? "Platform" : type == MovingObjects.movingObjectType.rockHead ? "Ground" : "Default", platform ? new[] { ("moving", "PlatformAction") } : hits);
            // Platforms are solid 2 by 0.5, the rock head is solid 2 by 2, and everything else is
            // a 1 by 1 trigger.
            if (platform) Box(go, 2f, 0.5f, false);
            else if (type == MovingObjects.movingObjectType.rockHead) Box(go, 2f, 2f, false);
            else Box(go, 1f, 1f, true);
            if (type == MovingObjects.movingObjectType.saw) go.AddComponent<Trap>();
            if (type == MovingObjects.movingObjectType.spikedHead)
            {
                // The spiked head's trap is a 1.5 square trigger on a child, larger than its own 1
                // by 1 box.
                var head = Child(go, "Head", 0f, 0f);
                Box(head, 1.5f, 1.5f, true);
                head.AddComponent<Trap>();
            }
            if (online) go.AddComponent<PhotonView>();
            var moving = go.AddComponent<MovingObjects>();
            moving._movingObjectType = type;
            moving.pathSprite = dot;
            if (online) PhotonNetwork.PrefabPool.ResourceCache["Traps/" + go.name] = go;
        }
    }

    /// <summary>"KEY+KEY*N" steps: hold those keys for N frames (1 if no N); "." is no key.</summary>
    public static IEnumerable<KeyCode[]> Frames(string steps)
    {
        // Steps are split by spaces, commas or newlines: "Right*30 Space+Right .*5" gives 30
        // frames of Right, one frame of Space with Right, then 5 frames with no key.
        foreach (var step in steps.Split(new[] { ' ', ',', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = step.Split('*');
            // Key names parse case-insensitively; an unknown name throws.
            var keys = parts[0] == "." ? new KeyCode[0] : parts[0].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
            // The same array is yielded for each of the N frames; N of 0 yields nothing.
            for (int i = 0, n = parts.Length > 1 ? int.Parse(parts[1]) : 1; i < n; i++) yield return keys;
        }
    }

    /// <summary>
    /// Last description printed per watched component, so Report prints only changes; the first
    /// report prints every one.
    /// </summary>
    private readonly Dictionary<object, string> seen = new Dictionary<object, string>();
    /// <summary>
    /// Play count per audio source as of the previous frame.
    /// </summary>
    private readonly Dictionary<AudioSource, int> sounds = new Dictionary<AudioSource, int>();
    private GameObject lastCheckpoint;
    /// <summary>
    /// Starts at "Level", so only a change away from that name is logged.
    /// </summary>
    private string lastScene = "Level";
    private bool shaking;

    /// <summary>Plays the steps a frame at a time, printing every 10 frames the player and each trap
    /// or moving object that changed, and as they happen checkpoints, scenes, sounds and shakes.</summary>
    public void Run(string steps, TextWriter log)
    {
        // Rest position is taken before any frame runs; a shake moves the camera off it, and
        // CameraShake puts it back.
        var rest = camera.transform.localPosition;
        // Starting from start keeps the initial checkpoint out of the log.
        lastCheckpoint = start;
        foreach (var keys in Frames(steps))
        {
            Host.Step(keys);
            Events(log, rest);
            // Uses the host's frame count, so reports fall on frames 10, 20 and so on.
            if (Time.frameCount % 10 == 0) Report(log);
        }
    }

    private void Events(TextWriter log, Vector3 rest)
    {
        int frame = Time.frameCount;
        // With no RoomController nothing is logged, and lastCheckpoint becomes null.
        var checkpoint = RoomController.Instance ? RoomController.Instance.currentCheckpoint : null;
        if (checkpoint && checkpoint != lastCheckpoint) log.WriteLine($"{frame}: checkpoint {checkpoint.name} at {(Vector2)checkpoint.transform.position}");
        lastCheckpoint = checkpoint;
        string scene = SceneManager.GetActiveScene().name;
        if (scene != lastScene) log.WriteLine($"{frame}: scene {scene} loaded");
        lastScene = scene;
        foreach (var source in Object.FindObjectsOfType<AudioSource>())
        {
            // A source not seen before counts as 0 plays, so plays before it was first seen are
            // logged once; several plays in one frame give one line.
            sounds.TryGetValue(source, out var played);
            if (source.timesPlayed > played) log.WriteLine($"{frame}: sound from {source.name} at {(Vector2)source.transform.position}");
            sounds[source] = source.timesPlayed;
        }
        // Only transitions are logged: one line when the camera leaves rest, one when it returns.
        bool moved = camera && camera.transform.localPosition != rest;
        if (moved != shaking) log.WriteLine(moved ? $"{frame}: camera shakes" : $"{frame}: camera back at rest");
        shaking = moved;
    }

    private void Report(TextWriter log)
    {
        var player = Player;
        if (player)
        {
            // Only the listed animator bools that are true are printed.
            var flags = new[] { "Move", "Jump", "Fall", "DoubleJump", "WallGlide", "Hitted" }.Where(player.animator.GetBool);
            string extra = (player.undying ? " undying" : "") + (player.nicknameText.gameObject.activeSelf ? $" nickname \"{player.nicknameText.text}\"" : "")
                + (NetworkManager.Instance && NetworkManager.Instance.pause ? " paused" : "");
            log.WriteLine($"{Time.frameCount}: player at {player.rigidbody2d.position} velocity {player.rigidbody2d.velocity} {string.Join(" ", flags)}{extra}");
        }
        var watched = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is Trampoline || b is SpikedBall || b is Fire || b is FallingPlatform || b is Fan || b is MovingObjects);
        foreach (var b in watched)
        {
            var animator = b.GetComponent<Animator>();
            var ball = b is SpikedBall s ? $" ball at {(Vector2)s.ball.position}" : "";
            // The Animator's text is its state followed by its true bools.
            string now = $"{b.name} at {(Vector2)b.transform.position}{ball}" + (animator ? $" [{animator}]" : "");
            if (seen.TryGetValue(b, out var before) && before == now) continue;
            seen[b] = now;
            log.WriteLine("    " + now);
        }
    }

    /// <summary>The map as text with the player (@) where it is.</summary>
    public string Draw()
    {
        // Copies the rows, so grid itself is left unchanged.
        var rows = grid.Select(r => r.ToCharArray()).ToArray();
        var player = Player;
        if (player)
        {
            // Inverse of the constructor's mapping: a player at (3.4, 0.9) on a 5-row map lands in
            // column 3, row 4, the bottom line.
            int x = (int)Math.Floor(player.transform.position.x), row = grid.Length - 1 - (int)Math.Floor(player.transform.position.y);
            // Rows may differ in length, so each is checked, and a player off the map draws
            // nothing.
            if (row >= 0 && row < rows.Length && x >= 0 && x < rows[row].Length) rows[row][x] = '@';
        }
        return string.Join("\n", rows.Select(r => new string(r)));
    }
}
