/*
 * Tests weapons, projectiles, pickups, collectable cubes and the object spawner in the town level.
 * Most tests have a second client in the room that records what reaches the network. Each test
 * first checks local effects after a few frames, such as objects created, HP lost or objects
 * destroyed. It then waits with Until for the RPCs, serialize messages or instantiate and destroy
 * operations the other client logged. Guns, bullets, pickups and cubes are assembled by hand,
 * often inactive so fields are set before they wake. Prefabs are registered with Engine so
 * PhotonNetwork can create them by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using H = System.Collections.Hashtable;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Jobs 15 to 19: weapons, projectiles, pickups and the spawner.</summary>
public class WeaponTests : World
{
    /// <summary>
    /// Second client of the current test, set by Play; Remote, Rpcs and Got read through it, so
    /// they need Play to have run first.
    /// </summary>
    NetworkingPeer m_Other;

    /// <summary>
    /// Records, in arrival order, what its Shoot and GotNewWeapon methods are called with, so a
    /// test can see what a gun or weapon manager was sent.
    /// </summary>
    public class Rec : MonoBehaviour
    {
        public List<object> Got = new List<object>();
        void Shoot(object[] a) { Got.Add(a); }
        void GotNewWeapon(string w) { Got.Add(w); }
    }

    // The town level with a second client in the room (its host when otherHosts), our player spawned.
    brasania_weaponManager Play(bool otherHosts = false)
    {
        // With otherHosts, this client stops at the staging lobby, and the other client creates
        // Town 1 with the level scene, DM mode and a kill target of 9 before this client joins at
        // random, so the other client is master. Otherwise this client creates the room and the
        // other client joins it by name.
        photon_mainmenu menu = otherHosts ? StartGame() : EnterLevel();
        m_Other = Connect();
        if (otherHosts)
        {
            m_Other.CreateRoom("Town 1", true, true, 8, new Hashtable { { "SceneName", Game.LevelScene }, { "GameMode", "DM" }, { "MaxKills", 9 } }, new[] { "SceneName" });
            Until(() => m_Other.InRoom);
            menu.AttemptJoinRandom();
            Until(() => Application.loadedLevelName == Game.LevelScene && PhotonNetwork.room != null);
        }
        else m_Other.JoinRoom(PhotonNetwork.room.name);
        // Waits until this client lists both players, then spawns the local player and returns the
        // first weapon manager found three frames later.
        Until(() => PhotonNetwork.playerList.Length == 2);
        menu.OnBtnGo_Clicked();
        Frames(0.06f);
        return One<brasania_weaponManager>();
    }

    /// <summary>
    /// Shot data as an untyped Hashtable: the given position and damage, identity rotation, forward
    /// direction, speed 50, a real velocity of (0,0,9) and zero x and y spread; the tests expect a
    /// rocket to take realvec as its velocity and dmg as its damage.
    /// </summary>
    static H Shot(Vector3 pos, float dmg)
    {
        return new H { { "pos", pos }, { "rot", Quaternion.identity }, { "velocity", Vector3.forward }, { "speed", 50f }, { "dmg", dmg }, { "realvec", new Vector3(0, 0, 9) }, { "varx", 0f }, { "vary", 0f } };
    }

    /// <summary>
    /// Adds a ranged weapon under the weapon manager that sends remote projectiles of the given
    /// type and plays a clip named shot; two frames run so it has started before the test fires it.
    /// </summary>
    static brasania_rangedWeapon Gun(brasania_weaponManager wm, REMOTE_PROJECTILE_TYPE type)
    {
        GameObject g = Game.Make("gun", wm.transform);
        brasania_rangedWeapon gun = g.AddComponent<brasania_rangedWeapon>();
        gun.m_RemoteProjectile = true;
        gun.m_RemoteProjType = type;
        gun.m_WM = wm;
        gun.m_GunShootSfx = g.AddComponent<AudioSource>();
        gun.m_GunShootSfx.clip = new AudioClip { name = "shot" };
        Frames(0.04f);
        return gun;
    }

    /// <summary>
    /// Builds an inactive pfb_bullet prefab with view 0, a 0.2 box collider, a gravity-free
    /// rigidbody and a projectile that explodes on collision into 2 debris pieces, and registers it
    /// for network instantiation by name.
    /// </summary>
    static GameObject Bullet()
    {
        GameObject b = Inactive("pfb_bullet");
        Game.View(b, 0);
        Game.Box<BoxCollider>(b, Vector3.one * 0.2f, true);
        b.AddComponent<Rigidbody>().useGravity = false;
        brasania_Projectile p = b.AddComponent<brasania_Projectile>();
        p.m_ExplodeOnCollision = true;
        p.m_PfbDebris = Game.Debris;
        p.m_DebrisCnt = 2;
        Engine.AddPrefab(b);
        return b;
    }

    GameObject Remote(string prefab, Vector3 pos)
    {
        // The other client instantiates the prefab, and the method waits for the copy with the
        // first returned view ID to exist here.
        int id = m_Other.Instantiate(prefab, pos, Quaternion.identity)[0];
        Until(() => PhotonView.Find(id) != null);
        return PhotonView.Find(id).gameObject;
    }

    /// <summary>
    /// Rpcs lists the argument arrays the other client received for that RPC method; Got tells
    /// whether it received any message whose first entry is op, such as destroy.
    /// </summary>
    List<object[]> Rpcs(string method) { return m_Other.ReceivedRpcs(method); }
    bool Got(string op) { return m_Other.Received.Any(m => (string)m[0] == op); }

    /// <summary>
    /// One takes the first loaded object of the type and throws when there is none.
    /// </summary>
    static T One<T>() where T : UnityEngine.Object { return All<T>()[0]; }
    static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

    [Fact]
    public void WeaponManager_FireRPG_AllCreateTheRocket_RemoteGunShoots()
    {
        brasania_weaponManager wm = Play();
        // Swapping to index 1 shows only that weapon. Firing an RPG creates the rocket here, owned
        // by this player, with damage 4 and velocity realvec, and sends OnCreateRocket with the
        // same damage and shooter ID.
        wm.SwapWeapon(1);
        Assert.False(wm.m_Weapons[0].activeSelf);
        Assert.True(wm.m_Weapons[1].activeSelf);
        wm.OnFireRPG(Shot(new Vector3(50, 5, 50), 4f));
        block3d_normal_projectile rocket = One<block3d_normal_projectile>();
        Assert.Equal(PhotonNetwork.player.ID, rocket.ShooterID);
        Assert.Equal(4f, rocket.m_Dmg);
        Assert.Equal(new Vector3(0, 0, 9), rocket.rigidbody.velocity);
        Until(() => Rpcs("OnCreateRocket").Count == 1);
        Hashtable sent = (Hashtable)Rpcs("OnCreateRocket")[0][0];
        Assert.Equal(4f, sent["dmg"]);
        Assert.Equal(PhotonNetwork.player.ID, sent["shooterid"]);

        // A local weapon at index 1 firing on remote sends ShootRemoteGun with idx 1, this
        // player's ID and a bullet ID greater than that ID.
        wg_LocalWeapon local = wm.m_Weapons[1].AddComponent<wg_LocalWeapon>();
        local.m_Idx = 1;
        local.m_WeaponManager = wm;
        local.wg_FireOnRemote(new H { { "vel", Vector3.up }, { "pos", Vector3.zero }, { "damage", 3f } });
        Until(() => Rpcs("ShootRemoteGun").Count == 1);
        Hashtable shot = (Hashtable)Rpcs("ShootRemoteGun")[0][0];
        Assert.Equal(1, shot["idx"]);
        Assert.Equal(PhotonNetwork.player.ID, shot["shooterid"]);
        Assert.True((int)shot["bulletid"] > PhotonNetwork.player.ID);

        // The other client's shot reaches the gun of that index on its copy here.
        GameObject enemy = Remote("pfb_NetworkPlayer", new Vector3(40, 1, 40));
        Rec gun = enemy.GetComponent<brasania_weaponManager>().m_Weapons[0].AddComponent<Rec>();
        // Sent back from the other client as index 0, the shot reaches that gun's Shoot as
        // velocity, position, damage, index, shooter ID and bullet ID, in that order.
        shot["idx"] = 0;
        m_Other.RPC(enemy.GetComponent<PhotonView>().viewID, "ShootRemoteGun", PhotonTargets.Others, shot);
        Until(() => gun.Got.Count == 1);
        Assert.Equal(new object[] { Vector3.up, Vector3.zero, 3f, 0, shot["shooterid"], shot["bulletid"] }, (object[])gun.Got[0]);
    }

    [Fact]
    public void RangedWeapon_FlamerThenRPG_RocketIsNotAFlame()
    {
        brasania_weaponManager wm = Play();
        // A flamer fired before an RPG must not leave the rocket flagged as a flame, and flamer2
        // is played only once, for the flamer's shot.
        Gun(wm, REMOTE_PROJECTILE_TYPE.flamer).BRASANIA_RangedWeaponFire(Shot(new Vector3(50, 5, 50), 1f));
        Gun(wm, REMOTE_PROJECTILE_TYPE.rpg).BRASANIA_RangedWeaponFire(Shot(new Vector3(50, 5, 50), 4f));
        Until(() => Rpcs("OnCreateRocket").Count == 1);
        Assert.True((bool)((Hashtable)Rpcs("OnCreateFlamer")[0][0])["isflamer"]);
        Assert.False((bool)((Hashtable)Rpcs("OnCreateRocket")[0][0])["isflamer"]);
        Assert.Single(Rpcs("PlaySfx"), a => (string)a[0] == "flamer2");
    }

    [Fact]
    public void RangedWeapon_RayFromScreenCentre_HitsTargetWithFakeProjectile()
    {
        brasania_weaponManager wm = Play();
        // The player stands at (0,1,-20) facing +z with a ray-cast gun. The shot leaves the
        // vehicle at 17 HP, and the only projectile made is a fake without a collider. The shot
        // sound and GetDamageRPC still reach the other client.
        wm.transform.position = new Vector3(0, 1, -20);
        wm.transform.rotation = Quaternion.identity;
        brasania_rangedWeapon gun = Gun(wm, REMOTE_PROJECTILE_TYPE.rpg);
        gun.m_IsRayCastAttack = true;
        gun.m_Projectile = Bullet();
        gun.BRASANIA_RangedWeaponFire(Shot(new Vector3(0, 5, -20), 3f));
        Frames(0.06f);
        Assert.Equal(17f, One<wg_VehicleHP>().m_CurrentHP);
        brasania_Projectile fake = One<brasania_Projectile>();
        Assert.True(fake.m_IsFake);
        Assert.Null(fake.collider);
        Until(() => Rpcs("PlaySfx").Count > 0 && Rpcs("GetDamageRPC").Count > 0);
        Assert.Equal("shot", Rpcs("PlaySfx")[0][0]);
    }

    [Fact]
    public void Rocket_HitsPlayerOnce_DebrisDamagesThenExpires()
    {
        brasania_weaponManager wm = Play();
        GameObject enemy = Remote("pfb_NetworkPlayer", new Vector3(40, 1, 40));
        // An RPG fired at the remote player's position is gone within 0.1 s, leaving 2 to 4 debris
        // pieces. The other client gets one RPC_DoDamage of 2 with this player's ID, then one of 1
        // for each debris piece, and all debris is gone after 3 s.
        wm.OnFireRPG(Shot(new Vector3(40, 1, 40), 2f));
        Frames(0.1f);
        Assert.Equal(0, All<block3d_normal_projectile>().Length);
        int debris = All<block3d_mp_deris>().Length;
        Assert.InRange(debris, 2, 4);
        Until(() => Rpcs("RPC_DoDamage").Count == 1 + debris);
        Assert.Equal(new object[] { 2f, PhotonNetwork.player.ID }, Rpcs("RPC_DoDamage")[0]);
        Assert.All(Rpcs("RPC_DoDamage").Skip(1), h => Assert.Equal(1f, h[0]));
        Frames(3f);
        Assert.Equal(0, All<block3d_mp_deris>().Length);
    }

    [Fact]
    public void Projectile_HitsVehicle_DamagesBreaksAndGoesEverywhere()
    {
        Play();
        Bullet();
        // Instantiates the bullet with data false, 2 and this player's ID, then sets its damage to
        // 5. Within 0.1 s it hits and leaves its 2 debris pieces, and the other client gets
        // RPC_Destroy, a destroy operation and GetDamageRPC with 5 and this player's ID.
        PhotonNetwork.Instantiate("pfb_bullet", new Vector3(0, 1, 10), Quaternion.identity, 0, new object[] { false, 2f, PhotonNetwork.player.ID }).GetComponent<brasania_Projectile>().m_Dmg = 5f;
        Frames(0.1f);
        Assert.Equal(0, All<brasania_Projectile>().Length);
        Assert.Equal(2, All<block3d_mp_deris>().Length);
        Until(() => Rpcs("RPC_Destroy").Count == 1 && Got("destroy"));
        Assert.Equal(new object[] { 5f, PhotonNetwork.player.ID }, Rpcs("GetDamageRPC")[0]);
    }

    [Fact]
    public void Projectile_RemoteCopy_IgnoresOlderPositions()
    {
        Play();
        Bullet();
        GameObject copy = Remote("pfb_bullet", new Vector3(30, 5, 30));
        Frames(0.04f);
        // Here the copy of the other client's bullet has no collider and no rigidbody.
        Assert.Null(copy.collider);
        Assert.Null(copy.rigidbody);
        Vector3 a = new Vector3(30, 5, 40);
        m_Other.SendSerialize(copy.GetComponent<PhotonView>().viewID, a, Quaternion.identity);
        Until(() => copy.transform.position.z > 35);
        // After a serialize at z 40 moves the copy past 35, an update stamped one second older
        // with z 0 must be ignored, so the copy ends within 0.1 of (30,5,40).
        copy.GetComponent<brasania_Projectile>().OnPhotonSerializeView(new PhotonStream(false, new object[] { new Vector3(30, 5, 0), Quaternion.identity }),
            new PhotonMessageInfo(copy.GetComponent<PhotonView>().owner, PhotonNetwork.time - 1, copy.GetComponent<PhotonView>()));
        Frames(1f);
        Assert.True(Vector3.Distance(a, copy.transform.position) < 0.1f);
    }

    [Fact]
    public void Barrel_FiresWithCooldown_BulletDamagesEnemyOffline()
    {
        Game.Build();
        // Offline target tagged Enemy at (0,0,3), with vehicle HP and no renderers to tint.
        GameObject target = Inactive("Enemy1");
        target.tag = "Enemy";
        target.transform.position = new Vector3(0, 0, 3);
        Game.Box<BoxCollider>(target, Vector3.one, false);
        wg_VehicleHP hp = target.AddComponent<wg_VehicleHP>();
        hp.m_MeshRenderersToChangeColor = new MeshRenderer[0];
        target.SetActive(true);
        wg_barrel barrel = new GameObject("Barrel").AddComponent<wg_barrel>();
        barrel.m_Projectile = Game.VehicleBullet;
        barrel.m_ProjectileSpeed = 2000;
        Frames(0.04f);
        object[] data = { 1, 7, 1, Quaternion.identity };
        // Two fires in the same frame yield one projectile. Its hit leaves 3 HP and the projectile
        // is gone; 0.6 s after the first fire a third fire works and HP drops to 2.
        barrel.Fire(data, "Hover1");
        barrel.Fire(data, "Hover1");
        Assert.Equal(1, All<wg_Projectile>().Length);
        Frames(0.3f);
        Assert.Equal(3f, hp.m_CurrentHP);
        Assert.Equal(0, All<wg_Projectile>().Length);
        Frames(0.3f);
        barrel.Fire(data, "Hover1");
        Frames(0.3f);
        Assert.Equal(2f, hp.m_CurrentHP);
    }

    [Fact]
    public void Barrel_Online_BulletDamagesEnemyPlayerOnce()
    {
        Play();
        Remote("pfb_NetworkPlayer", new Vector3(50, 1, 53));
        wg_barrel barrel = new GameObject("Barrel").AddComponent<wg_barrel>();
        barrel.transform.position = new Vector3(50, 1, 50);
        barrel.m_Projectile = Game.VehicleBullet;
        barrel.m_ProjectileSpeed = 2000;
        Frames(0.04f);
        // The barrel fires from 3 units in front of the remote player, and that player must be
        // damaged exactly once, as one RPC_DoDamage that stays single half a second later.
        barrel.Fire(new object[] { PhotonNetwork.player.ID, 7, 2, Quaternion.identity }, "Hover1");
        Until(() => Rpcs("RPC_DoDamage").Count > 0);
        Frames(0.5f);
        Assert.Single(Rpcs("RPC_DoDamage"));
    }

    [Fact]
    public void Pickup_PlayerTouchesShotgun_GetsItAndItGoesEverywhere()
    {
        brasania_weaponManager wm = Play();
        block3d_pickup_obj shotgun = One<block3d_pickup_obj>();
        Rec rec = wm.gameObject.AddComponent<Rec>();
        // Waits until the other client has a ser message whose third entry is 5, after which the
        // shotgun is no longer at y 1. Moving the player onto it gives GotNewWeapon SHOTGUN,
        // destroys it here and sends destroy.
        Until(() => m_Other.Received.Any(m => (string)m[0] == "ser" && (int)m[2] == 5));
        Assert.NotEqual(1f, shotgun.transform.position.y);
        wm.transform.position = shotgun.transform.position;
        Frames(0.1f);
        Assert.Equal(new object[] { "SHOTGUN" }, rec.Got);
        Assert.True(shotgun == null);
        Until(() => Got("destroy"));
    }

    [Fact]
    public void PickupObj_PrefZeroHides_AndGoesAfterItsTime()
    {
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("r");
        block3d_pickup_obj[] pickups = new block3d_pickup_obj[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject go = Inactive("PickUp_GG");
            Game.View(go, 7 + i);
            Game.Box<BoxCollider>(go, Vector3.one, true);
            Game.Make("mesh", go.transform);
            pickups[i] = go.AddComponent<block3d_pickup_obj>();
            pickups[i].m_PrefName = "gg" + i;
            pickups[i].m_DestroyAfterSecs = 0.5f;
            go.SetActive(true);
        }
        // Only gg1 has its PlayerPrefs value set to 1, so gg0 reads 0 and hides, with its collider
        // off and its mesh child gone, while gg1 keeps both; after 0.5 s both pickups are
        // destroyed.
        PlayerPrefs.SetInt("gg1", 1);
        Frames(0.1f);
        Assert.False(pickups[0].collider.enabled);
        Assert.Equal(0, pickups[0].transform.childCount);
        Assert.True(pickups[1].collider.enabled);
        Assert.Equal(1, pickups[1].transform.childCount);
        Frames(0.5f);
        Assert.True(pickups[0] == null && pickups[1] == null);
    }

    [Fact]
    public void CollectableCube_OnMaster_ColouredThenExpiresOnceEverywhere()
    {
        Play();
        GameObject cube = Inactive("collect_cube");
        Game.View(cube, 0);
        Game.Box<BoxCollider>(cube, Vector3.one, false);
        cube.AddComponent<Rigidbody>().useGravity = false;
        cube.AddComponent<MeshRenderer>();
        block3d_CollectableCube c = cube.AddComponent<block3d_CollectableCube>();
        c.m_Colrs = new[] { Color.red, Color.green, Color.blue };
        // This cube, created on the master, takes one of the three colours within two frames and
        // is gone after 0.5 s; the other client gets a destroy operation and exactly one
        // DestroyMeClients.
        c.m_DestroyAfter = new Vector2(0.5f, 0);
        Engine.AddPrefab(cube);
        GameObject mine = PhotonNetwork.Instantiate("collect_cube", new Vector3(50, 1, 50), Quaternion.identity, 0);
        Frames(0.04f);
        Assert.Contains(mine.renderer.material.color, c.m_Colrs);
        Frames(0.5f);
        Assert.True(mine == null);
        Until(() => Got("destroy"));
        Assert.Single(Rpcs("DestroyMeClients"));
    }

    [Fact]
    public void Spawner_OnMaster_SpawnsByChanceAndCount()
    {
        Play();
        block3d_ObjectSpawner sp = block3d_ObjectSpawner.Instance;
        // The first spawnable's minimum becomes 2, and a second entry with minimum 5 but chance 0
        // must add nothing. One spawn event therefore makes exactly two PickUp_RPG pickups here
        // and two inst operations for PickUp_RPG at the other client.
        sp.m_Spawnables[0].m_MinCount = 2;
        sp.m_Spawnables = new[] { sp.m_Spawnables[0], new SpawnableGO { m_Prefabs = new[] { Game.Pickup }, m_MinCount = 5, m_Chance = 0 } };
        sp.OnRxSpawnEvent(new Vector3(20, 1, 20));
        Frames(0.2f);
        Assert.Equal(2, All<block3d_pickup_obj>().Count(p => p.name.StartsWith("PickUp_RPG")));
        Until(() => m_Other.Received.Count(m => (string)m[0] == "inst" && (string)m[2] == "PickUp_RPG") == 2);
    }

    [Fact]
    public void Spawner_NotMaster_AsksTheMaster()
    {
        // With the other client as master, a spawn event here is forwarded to it as SpawnOnMC with
        // the position, and no RPG pickup appears locally.
        Play(true);
        Assert.False(PhotonNetwork.isMasterClient);
        block3d_ObjectSpawner.Instance.OnRxSpawnEvent(new Vector3(20, 1, 20));
        Until(() => Rpcs("SpawnOnMC").Count == 1);
        Assert.Equal(new Vector3(20, 1, 20), Rpcs("SpawnOnMC")[0][0]);
        Frames(0.2f);
        Assert.DoesNotContain(All<block3d_pickup_obj>(), p => p.name.StartsWith("PickUp_RPG"));
    }
}
