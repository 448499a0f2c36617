/*
 * Sets up one networked player on every client and keeps the copies in step. Awake splits by
 * ownership. The owner's copy enables its camera, input and hit collector, and sends its name,
 * skin, platform and starting weapon as RPCs. Other clients' copies show the remote body and strip
 * out the input scripts. When Photon serializes the view, the owner writes its transform, camera
 * pitch, arm clip, saw and knife state and health; remote copies read these and ease toward them
 * in Update. A timer on remote copies pings a silent owner and, if no reply comes, has the object
 * destroyed.
 */
using UnityEngine;

public class block3d_photonPlayerSync : Photon.MonoBehaviour  
{
	public GameObject m_RemoteCharacter;
	public GameObject m_TouchPads;
	public GameObject m_LocalCam;
	public GameObject m_Collector;
	public GameObject m_txtMyName;
	public MonoBehaviour m_FPSInputController;
	public CharacterMotor m_CharacterMotor;
	public CharacterController m_CC;
	public MonoBehaviour m_FirstPersonControlCustom;
	public MonoBehaviour m_PlayerController;
	public MouseLook m_MouseLook;
	
	public Animation m_LocalArmAnimation;
	public Animation m_RemoteArmAnimation;
	public brasania_weaponManager m_RemoteWeaponManager;
	public Material[] m_Skins; // max 8 skins
	
	public GameObject m_LocalPlayerStuff;
	public GameObject m_RemotePlayerStuff;
	public GameObject m_RemoteRagdollPlayerStuff;
	
	public block3d_remoteHeadRot m_RemoteHeadScript;
	
	public int m_SyncSpeed = 8;
	
	// sfx
	public AudioSource m_LocalChainsawSFX;
	public AudioSource m_RemoteChainsawSFX;
	
	public AudioSource m_LocalKnifeSFX;
	public AudioSource m_RemoteKnifeSFX;
	public GameObject m_RemoteChainsaw;
	
	public brasania_PhotonHit m_HitScript;
	
	public AudioSource[] m_LocalGunSounds;
	public AudioSource[] m_RemoteGunSounds;
	
	/// <summary>
	/// Seconds without a position before the owner is pinged. At twice this value, counted from the
	/// start of the silence, the object is destroyed.
	/// </summary>
	private float m_AreWeDeadMaxtime = 5;
	
	/// <summary>
	/// Latest state received from the owner. Zero and identity double as "nothing received", since
	/// Update only moves toward values that differ from them.
	/// </summary>
	public Vector3 m_PosOnClients;
	public Quaternion m_RotOnClients;
	
	private AudioSource m_SFXSource;	
	/// <summary>
	/// False on remote copies until the first packet arrives. Until then Update leaves them alone;
	/// the first packet snaps them into place.
	/// </summary>
	private bool m_firstUpdate = false;
	
	public RuntimePlatform m_PlayerPlatform;
	
	public bool m_IsPaused = false;
	
	private bool m_DidFindANewMC = false;
	
	
	#region extra Kill check
	
	private float m_AreWeDeadTimer = 0;
	
	private bool m_AskedOwnerToPingMe = false;
	
	private bool m_AskedToBeKilled = false;
	
	#endregion
	
	// Use this for initialization
	void Awake() 
	{
		m_PosOnClients = Vector3.zero;
		m_RotOnClients = Quaternion.identity;
		
		// Ownership decides which half of the prefab survives on this client.
		if( photonView.isMine )
		{
			m_PlayerPlatform = Application.platform;
			
			// destroy remote character
			if( m_RemoteCharacter != null )
				Destroy( m_RemoteCharacter );
			
			if( 
				Application.platform == RuntimePlatform.Android ||
				Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.WP8Player
				)
			{
				// destroy touchpads, cant destroy cause its being used in joypad script
				if( m_TouchPads != null )
					m_TouchPads.SetActive( true );
				
			}
			
			// set local camera true
			if( m_LocalCam != null )
				m_LocalCam.SetActive( true );
				
			// turn on hit collector
			if( m_Collector != null )
				m_Collector.SetActive( true );
			
			// Destroy my nametag
			if( m_txtMyName != null )
				Destroy( m_txtMyName );
				
			if( m_CC != null )
			{
				m_CC.enabled = true;
			}
			
			// Reaches each component on this GameObject that has an EnableComps method; it is not
			// an error if none has one.
			gameObject.SendMessage( "EnableComps", true, SendMessageOptions.DontRequireReceiver );
				
			// Only editor, web and Windows builds enable mouse look and keyboard movement here.
			if( Application.isEditor || Application.isWebPlayer || Application.platform == RuntimePlatform.WindowsPlayer )
			{
				MouseLook mouseLook = m_LocalCam.GetComponent<MouseLook>();
				if( mouseLook != null )
				{
					mouseLook.enabled = true;
				}
				
				FPSInputController fpsInputController = gameObject.GetComponent<FPSInputController>();
				if( fpsInputController != null )
				{
					fpsInputController.enabled = true;
				}
				
				MouseLook mouseLook2 = gameObject.GetComponent<MouseLook>();
				if( mouseLook2 != null )
				{
					mouseLook2.enabled = true;
				}
				
				CharacterMotor characterMotor = gameObject.GetComponent<CharacterMotor>();
				if( characterMotor != null )
				{
					characterMotor.enabled = true;
				}
				
				
			}
			
			AudioSource auSource = gameObject.GetComponent<AudioSource>();
			if( auSource != null )
			{
				auSource.enabled = true;
			}
			
			block3d_remoteHeadRot remoteHeadRot = gameObject.GetComponent<block3d_remoteHeadRot>();
			if( remoteHeadRot != null )
			{
				remoteHeadRot.enabled = false;
			}
			
			// send name
			gameObject.name =string.Format( "{0}", PhotonNetwork.player.name );
			
			// set skin
			if( PlayerPrefs.HasKey( "PlayerSkin" ) )
			{
				int _selectedSkin = PlayerPrefs.GetInt( "PlayerSkin" );
				if( m_LocalPlayerStuff != null )
				{
					// An index beyond the skins array keeps the default material and sends no skin
					// RPC.
					if( m_Skins != null && _selectedSkin < m_Skins.Length )
					{
						
						m_LocalPlayerStuff.renderer.material = m_Skins[ _selectedSkin ];
						
						// OthersBuffered keeps the call on the server, so players who join later
						// also get this skin.
						if( photonView != null )
							photonView.RPC( "RPC_SetSkin", PhotonTargets.OthersBuffered, _selectedSkin );
						
					}
					
				}
			}
			
			// tell the remote clients that my name and set their game objects names
			if( photonView != null )
			{
				photonView.RPC( "RPC_SetName", PhotonTargets.OthersBuffered, gameObject.name );
				
				// AllBuffered also runs the call here, where its isMine check ignores it.
				photonView.RPC( "SetPlatformOnRemotes", PhotonTargets.AllBuffered, (int)m_PlayerPlatform );
				
			}
			
			// tell the remote clients that my playerwill switch to blaster
			OnSwapWeapon( 0 );
			
			// Send a message that this player has joined 
			block3d_mp_ChatSystem _mgr = block3d_mp_ChatSystem.Instance;
			if( _mgr != null )
				_mgr.OnRxChatMsg( gameObject.name + " Spawned" );
			
		} 
		else
		{
			
			// On other clients this object only mirrors its owner. The remote body is shown, and
			// the owner-only camera, touch pads and hit collector are destroyed.
			m_RemoteCharacter.SetActive( true );
			
			Destroy( m_TouchPads );
			Destroy( m_LocalCam );
			
			Destroy( m_Collector );
			
			// adding audiosource to remote cuz weapons use this in callback
			m_SFXSource = gameObject.AddComponent<AudioSource>();
			m_SFXSource.playOnAwake = false;
			
			// setting tag to enemy so that blasters can show hit on this player
			gameObject.tag = "Enemy";
			
			// make sure input stuff is not attached
			Destroy( m_FPSInputController );
			Destroy( m_CharacterMotor );
			Destroy( m_FirstPersonControlCustom );
			Destroy( m_PlayerController );
			Destroy( m_MouseLook );
		}
	}
	
	[RPC]
	public void SetPlatformOnRemotes( int _platform )
	{
		if( photonView != null )
		{
			if( !photonView.isMine )
			{
				m_PlayerPlatform = (RuntimePlatform)_platform;
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( PhotonNetwork.connected )
		{
			if( photonView == null )
				return;
			if(!photonView.isMine)
			{
				// Nothing moves until the first packet has arrived.
				if( !m_firstUpdate )
					return;
				
				// lerp local position
				if( m_PosOnClients != Vector3.zero )
				{
					// With m_SyncSpeed 8 at 60 frames per second, each frame closes about 13% of
					// the remaining gap, so the copy trails the received position smoothly.
					transform.position = Vector3.Lerp( transform.position, m_PosOnClients, Time.deltaTime * m_SyncSpeed );
				}
				else
				{
					// Reached only while no position has arrived. After 5 s the owner is asked to
					// answer. A WeAreNotDead reply resets both the timer and this flag; otherwise
					// the timer keeps running, and at 10 s KillMeNow is sent to all clients, once.
					if( !m_AskedOwnerToPingMe )
					{
						m_AreWeDeadTimer += Time.deltaTime;
						if( m_AreWeDeadTimer >= m_AreWeDeadMaxtime )
						{
							Debug.Log( "Where is my owner?" );
							m_AskedOwnerToPingMe = true;
							photonView.RPC( "AreWeDeadYet", PhotonTargets.Others );
						}
					}
					else if( !m_AskedToBeKilled )
					{
						m_AreWeDeadTimer += Time.deltaTime;
						if( m_AreWeDeadTimer >= (m_AreWeDeadMaxtime * 2) )
						{
							m_AskedToBeKilled = true;
							photonView.RPC( "KillMeNow", PhotonTargets.All );
						}
						
					}
				}
				
				// lerp local rotaion
				if( m_RotOnClients != Quaternion.identity )
				{
					// A rotation with any NaN component is skipped, because Lerp would carry the
					// NaN into the transform.
					if( !float.IsNaN( m_RotOnClients.x ) && 
						!float.IsNaN( m_RotOnClients.y ) && 
						!float.IsNaN( m_RotOnClients.z ) && 
						!float.IsNaN( m_RotOnClients.w ) )
					{
						transform.rotation = Quaternion.Lerp( transform.rotation, m_RotOnClients, Time.deltaTime * m_SyncSpeed );
					}
				}
				
				
			}
			
		}
	}
	
	public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		// Reads must take values in the same order and number as these writes: position, rotation,
		// pitch, arm clip, saw, knife, health. The optional values are written when the owner's
		// references are set and read when the remote's references are set, so both must match on
		// the prefab.
		if( stream.isWriting )
		{
			// send postiton and rotation to clients
			stream.SendNext( transform.position );
			stream.SendNext( transform.rotation );
			
			// send look up/down rot to clients
			if( m_LocalCam != null )
			{
				stream.SendNext( m_LocalCam.transform.eulerAngles.x );
			}
			
			// get current gun anim
			string _animName = string.Empty;
			if( m_LocalArmAnimation )
			{
				// Sends the first enabled clip in the arm animation, or an empty string when none
				// is playing; remotes skip empty names.
				foreach( AnimationState anim in m_LocalArmAnimation ) 
				{
					if( anim.enabled ) 
					{
						_animName = anim.name;
						break;
					}
				}
			}
			stream.SendNext( _animName );
			
			// send chainsaw state
			if( m_LocalChainsawSFX )
			{
				stream.SendNext( m_LocalChainsawSFX.isPlaying );
			}
			
			// send knife state
			if( m_LocalKnifeSFX )
			{
				stream.SendNext( m_LocalKnifeSFX.isPlaying );
			}
			
			// tell clients about my hp/shield
			stream.SendNext( m_HitScript.m_Currenthp );

		}
		else
		{
			// remote clients read from stream
			m_PosOnClients = (Vector3)stream.ReceiveNext();
			m_RotOnClients = (Quaternion)stream.ReceiveNext();
			
			// The first packet places the copy directly, so it does not visibly slide from where
			// it spawned.
			if( !m_firstUpdate )
			{
				m_firstUpdate = true;
				transform.position = m_PosOnClients;
				transform.rotation = m_RotOnClients;
			}
			
			// have to do this here otherwise data shifts around and does not work properly
			if( m_RemoteHeadScript != null )
			{
				m_RemoteHeadScript.m_HeadRotX = (float)stream.ReceiveNext();
			}
			
			// apply anim row
			string _animName = (string)stream.ReceiveNext();
			
			// check if not empty
			if( _animName != string.Empty )
			{
				// play anim
				if( m_RemoteArmAnimation )
				{
					m_RemoteArmAnimation.CrossFade( _animName );
				}
			}
			
			// play chainsaw 3d
			if( m_RemoteChainsawSFX )
			{
				bool _currentSaw = (bool)stream.ReceiveNext();
				
				// The saw model receives the flag on every packet, whether it is true or false.
				m_RemoteChainsaw.SendMessage( "PlayAnim", _currentSaw, SendMessageOptions.DontRequireReceiver );
				
				if( _currentSaw && m_RemoteChainsawSFX.enabled )
				{
					m_RemoteChainsawSFX.Play();
				}
				else if( m_RemoteChainsawSFX.enabled )
				{
					m_RemoteChainsawSFX.Stop();
				}
			}
			
			// play knife 3d
			if( m_RemoteKnifeSFX )
			{
				bool _currentKnife = (bool)stream.ReceiveNext();
				
				if( _currentKnife && m_RemoteKnifeSFX.enabled )
				{
				
					m_RemoteKnifeSFX.Play();
				}
				else if( m_RemoteKnifeSFX.enabled )
				{
					m_RemoteKnifeSFX.Stop();
				}
			}
			
			// apply hp/shield
			if( m_HitScript != null )
			{
				// The owner's health overwrites the local value on every packet.
				m_HitScript.m_Currenthp = (float)stream.ReceiveNext();
			}
		}
	}
	
	[RPC]
	public void WeArePaused( string _pausedPlayer )
	{
		Debug.Log( _pausedPlayer + " Paused, WeArePaused on (" + PhotonNetwork.player.name + ")" );
		
		// run this on the client that owns this player
		// if i am not mine, then i am owned by some other on, try to a new player MC
		
		if( photonView != null )
		{
			// Only the master client acts, and only on a copy it does not own. It notes the
			// previous owner's ID, gives the view a fresh ID and destroys the object over the
			// network. It then hands each bg_Vehicle whose owner ID matches over to itself.
			if( !photonView.isMine )
			{
				// am I the master client 
				if( PhotonNetwork.isMasterClient )
				{
					// store my ID
					int _previousOwnerID = photonView.owner.ID;
					
					// Setting owner to master client
					photonView.viewID = PhotonNetwork.AllocateViewID();
					
					// destroy me
					PhotonNetwork.Destroy( this.gameObject );
					
					// find the paused players vehicle
					bg_Vehicle[] _vehicles = FindObjectsOfType<bg_Vehicle>();
					if( _vehicles != null )
					{
						// find by owner ID
						foreach( bg_Vehicle _vehicle in _vehicles )
						{
							int _ownerID = _vehicle.GetOwnerID();
							Debug.Log( "PreId " + _previousOwnerID + " vehicle owner " + _ownerID );
							if( _ownerID == _previousOwnerID )
							{
								// pass control to the MC on this vehicle
								_vehicle.SwapControlToMC();
							}
						}
					}
				}
			}
		}
	}
	
	public void ForceBackToMain()
	{
		OnApplicationPause( true );
	}
	
	void OnApplicationPause( bool _state )
	{
	}
	
	public void OnPlaySfx( string _sfxName )
	{
		if( photonView != null )
		{
			photonView.RPC( "PlaySfx", PhotonTargets.Others, _sfxName );
		}
	}
	
	public void OnSwapWeapon( int _idx )
	{
		if( photonView != null )
		{
			photonView.RPC( "PRC_SetWeapon", PhotonTargets.OthersBuffered, _idx );
		}
	}
	
	#region check if player has left but did not transfer ownership properly
	
	[RPC]
	public void KillMeNow()
	{
		// Sent to All, so every client runs this, but only the master client or the owner performs
		// the network destroy.
		if( PhotonNetwork.isMasterClient )
		{
			PhotonNetwork.Destroy( gameObject );
		}
		else
		{
			if( photonView != null )
			{
				if( photonView.isMine )
				{
					PhotonNetwork.Destroy( gameObject );
				}
			}
		}
	}
	
	[RPC]
	public void AreWeDeadYet()
	{
		if( photonView != null )
		{
			// Only the owner replies, and it replies to all other clients at once, so one answer
			// resets every waiting copy.
			if( photonView.isMine )
			{
				photonView.RPC( "WeAreNotDead", PhotonTargets.Others );
			}
		}
	}
	
	[RPC]
	public void WeAreNotDead()
	{
		m_AreWeDeadTimer = 0;
		// Clearing the flag lets the 5 s cycle start again if positions still do not arrive.
		m_AskedOwnerToPingMe = false;
	}
	
	#endregion
	
	[RPC]
	void PRC_SetWeapon( int _idx )
	{
		if( m_RemoteWeaponManager != null )
		{
			m_RemoteWeaponManager.SwapWeapon( _idx );
		}
	}
	
	[RPC]
	void RPC_SetName( string _name )
	{
		gameObject.name = _name;
	}
	
	[RPC]
	void RPC_SetSkin( int _skinIdx )
	{
		// The skin goes on both the live body and the ragdoll, so the corpse matches the player.
		if( m_RemotePlayerStuff != null )
			m_RemotePlayerStuff.renderer.material = m_Skins[ _skinIdx ];
		
		if( m_RemoteRagdollPlayerStuff != null )
			m_RemoteRagdollPlayerStuff.renderer.material = m_Skins[ _skinIdx ];
	}
	
	[RPC]
	void PlaySfx( string _sfx, PhotonMessageInfo _info )
	{
		if( m_RemoteGunSounds == null )
			return;
		
		// Plays each remote gun source whose clip name matches the name sent by OnPlaySfx,
		// skipping null, inactive or disabled sources.
		foreach( AudioSource aSrc in m_RemoteGunSounds )
		{
			if( aSrc != null )
			{
				if( aSrc.gameObject.activeSelf )
				{
					if( aSrc.clip.name == _sfx )
					{
						if( aSrc.enabled )
						{
							if( aSrc.gameObject.activeSelf )
								aSrc.Play();
						}
					}
				}
			}
		}
	}
}
