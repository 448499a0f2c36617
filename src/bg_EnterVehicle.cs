/*
 * Lets the locally controlled player get into and out of a nearby bg_Vehicle. Trigger callbacks
 * record one candidate vehicle, and Update polls the wg_VehicleController buttons and a keyboard
 * key. EnterVehicle and ExitCurrentVehicle switch the player's own movement, camera and mouse-look
 * components off or on, while the vehicle parents and seats the player. In a Photon room only the
 * instance whose photonView is mine runs this logic, and hiding the character model is sent as a
 * buffered RPC so later joiners see the same state. Outside a room the same steps run locally, and
 * the player's starting parent is kept for restoring on exit.
 */
using UnityEngine;

public class bg_EnterVehicle : Photon.MonoBehaviour {
	
	public KeyCode m_EnterVehicleKeyCode;
	public float m_EnterVehicleDistance;
    /// <summary>
    /// Desktop movement script. It is switched off while driving only in the editor, web player and
    /// Windows builds.
    /// </summary>
    public MonoBehaviour m_PlayerMotor;
	public bg_Vehicle m_CurrentVehicle;
    public CharacterController m_CC;
    public MouseLook m_MyMouseLook;
    public MouseLook m_CamMouseLook;
    public Camera m_Cam;

	/// <summary>
	/// Vehicle whose driveable trigger the player is inside. OnTriggerEnter sets it, and
	/// OnTriggerExit and ExitCurrentVehicle clear it. Every branch of Update depends on it being
	/// set.
	/// </summary>
	bg_Vehicle m_VehicleCloseToMe;
    /// <summary>
    /// Cooldown flag, cleared on enter and on exit. enableEnterButton sets it again two seconds
    /// after an exit, and while it is false OnTriggerEnter ignores vehicles.
    /// </summary>
    bool m_CanEnter = true;
    /// <summary>
    /// Filled in init with every object tagged GameplayControl.
    /// </summary>
    public GameObject[] m_Controls;
    public MonoBehaviour m_FPSControlCustom;
    /// <summary>
    /// Skin index handed to the vehicle on entering. It is read from the PlayerPrefs key PlayerSkin
    /// when that key exists, otherwise it stays 0.
    /// </summary>
    public int PLAYER_SKIN_IDX = 0;
    /// <summary>
    /// Parent the player had at Start in single player. SetParent(null) restores it after leaving a
    /// vehicle.
    /// </summary>
    Transform m_SinglePlayerParent;
    /// <summary>
    /// Character model objects that HidePlayer hides while the player is in a vehicle.
    /// </summary>
    public GameObject m_LocalCharacter;
    public GameObject m_RemoteCharacter;

    /// <summary>
    /// Falls back to the CharacterController on this object so toggleComponents has one to enable
    /// and disable.
    /// </summary>
    void Awake() {
        if( m_CC == null) {
            m_CC = gameObject.GetComponent<CharacterController>();
        }
    }

	// Use this for initialization
	void Start () {
        // In a room only the owning client initializes. Remote copies keep their defaults, and
        // Update returns early for them.
        if( PhotonNetwork.room != null) {
            if ( photonView != null && photonView.isMine) {
                init();
            }
        }
        else {//Singleplayer
            init();

            // Captured only in single player, where SetParent needs it to put the player back
            // after exiting.
            if( transform.parent != null) {
                m_SinglePlayerParent = transform.parent;
            }
        }
	}

    /// <summary>
    /// Clears both vehicle references and hides the joystick and the enter, exit and shoot buttons,
    /// so the UI starts in on-foot mode.
    /// </summary>
    void init() {
        m_CurrentVehicle = null;
        m_VehicleCloseToMe = null;

        if( wg_VehicleController.Instance != null) {
            wg_VehicleController.Instance.ResetAll();
            wg_VehicleController.Instance.SetMovementJoystick(false);
            wg_VehicleController.Instance.SetButtonEnter(false);
            wg_VehicleController.Instance.SetButtonExit(false);
            wg_VehicleController.Instance.SetButtonShoot(false);
        }

        m_Controls = GameObject.FindGameObjectsWithTag("GameplayControl");
        m_CanEnter = true;

        if (PlayerPrefs.HasKey("PlayerSkin")) {
            PLAYER_SKIN_IDX = PlayerPrefs.GetInt("PlayerSkin");
        }
    }
	
	// Update is called once per frame
    void Update() {
        if (PhotonNetwork.room != null) {
            if ( photonView != null && photonView.isMine == false) {
                return;
            }
        }
        
        // Nothing happens unless a vehicle is in range. The enter button follows whether that
        // vehicle is free: DriverID 0 shows it, any other value hides it. Checking the enabled
        // state first avoids calling the setter every frame.
        if ( m_VehicleCloseToMe != null) {
            if (m_VehicleCloseToMe.DriverID == 0) {
                if( wg_VehicleController.Instance.IsButtonEnterEnabled == false) {
                    wg_VehicleController.Instance.SetButtonEnter(true);
                }
            }
            else {
                if( wg_VehicleController.Instance.IsButtonEnterEnabled == true) {
                    wg_VehicleController.Instance.SetButtonEnter(false);
                }
            }

            // On foot, entering needs the button shown and either a press of it or a release of
            // the key. The same key also exits, but that is read only in the else branch, so one
            // release does not do both.
            if ( m_CurrentVehicle == null) {
                if ( wg_VehicleController.Instance.IsButtonEnterEnabled == true) {
                    if ( wg_VehicleController.Instance.IsEnterButtonPressed() == true || Input.GetKeyUp(m_EnterVehicleKeyCode) == true) {
                        EnterVehicle();
                    }
                }
            }
            else { //we have a vehicle
                // Exit and fire both wait for the exit button, which is enabled 0.25 s after
                // entering, so input right after entering does not exit at once.
                if ( wg_VehicleController.Instance.IsButtonExitEnabled == true) {
                    if (wg_VehicleController.Instance.IsExitButtonPressed() == true || Input.GetKeyUp(m_EnterVehicleKeyCode) == true) {
                        ExitCurrentVehicle();
                    }

                    // Z is read with GetKey, so Fire runs on every frame the key is held, not once
                    // per press.
                    if (wg_VehicleController.Instance.IsShootButtonPressed() == true || Input.GetKey(KeyCode.Z)) {
                        m_CurrentVehicle.Fire();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Player controls are switched off before m_VehicleCloseToMe becomes the current vehicle and
    /// that vehicle parents and seats this player. CancelInvoke drops any pending enableExitButton,
    /// so only one delayed call is queued.
    /// </summary>
    void EnterVehicle() {
        m_CanEnter = false;
        toggleComponents(false);
        m_CurrentVehicle = m_VehicleCloseToMe;
        m_CurrentVehicle.EnterVehicle(this);
        wg_VehicleController.Instance.SetMovementJoystick(true);
        wg_VehicleController.Instance.SetButtonEnter(false);
        wg_VehicleController.Instance.SetButtonShoot(true);
        CancelInvoke("enableExitButton");
        Invoke("enableExitButton", 0.25f);

        // AllBuffered sends the hide to every client, including ones that join later. Single
        // player calls the method directly.
        if (PhotonNetwork.room != null) {
            if (photonView != null) {
                photonView.RPC("HidePlayer", PhotonTargets.AllBuffered, true);
            }
        }
        else {
            HidePlayer(true);
        }
    }

    /// <summary>
    /// true hides both character models and false shows them. Either model may be unassigned.
    /// </summary>
    [RPC]
    public void HidePlayer( bool _val) {
        if (m_LocalCharacter != null) {
            m_LocalCharacter.SetActive(!_val);
        }
        if ( m_RemoteCharacter != null) {
            m_RemoteCharacter.SetActive(!_val);
        }
    }

    /// <summary>
    /// Invoked two seconds after exiting. Until then OnTriggerEnter does not pick up a vehicle.
    /// </summary>
    void enableEnterButton() {
        m_CanEnter = true;
    }

    void enableExitButton() {
        wg_VehicleController.Instance.SetButtonExit(true);
    }

    /// <summary>
    /// false switches to driving mode and true switches back to on foot. The camera is zeroed
    /// locally and then in world space before it is enabled or disabled. Desktop builds toggle the
    /// motor and both mouse-look scripts, while Android, iPhone and WP8 builds toggle
    /// m_FPSControlCustom instead.
    /// </summary>
    void toggleComponents( bool _val) {
        if (m_Cam != null) {
            m_Cam.transform.localEulerAngles = Vector3.zero;
            m_Cam.transform.eulerAngles = Vector3.zero;
            m_Cam.enabled = _val;
        }

        wg_DriverUI.Instance.ToggleControls(_val);

        if ( m_CC != null) {
            m_CC.enabled = _val;
        }

        if (Application.isEditor || Application.isWebPlayer || Application.platform == RuntimePlatform.WindowsPlayer) {
            if (m_PlayerMotor != null) {
                m_PlayerMotor.enabled = _val;
            }
            if (m_MyMouseLook != null) {
                m_MyMouseLook.enabled = _val;
            }
            if (m_CamMouseLook != null) {
                m_CamMouseLook.enabled = _val;
            }
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player) {
            if (m_FPSControlCustom != null) {
                m_FPSControlCustom.enabled = _val;
            }
        }
    }

    void OnDestroy() {
        if (PhotonNetwork.room != null) {
            if (photonView != null && photonView.isMine == false) {
                return;
            }
        }
    }

    /// <summary>
    /// Applies damage, then ejects. A shooter id of 0 or more sends the ranged-weapon hit message
    /// with [damage, shooterID]. A negative id sends BeenHit with the damage alone. Neither message
    /// needs a receiver. bg_Vehicle.ForceExit calls this with 5 damage.
    /// </summary>
    public void ExitAndRxDamage( int _shooterID, float _dmg) {
        Debug.Log("ExitAndRxDamage " + gameObject.name);
        object[] data = new object[] { _dmg, _shooterID };
        if (_shooterID >= 0) {
            gameObject.SendMessage("HitByRaycastFromBRASANIA_rangedWeapon", data, SendMessageOptions.DontRequireReceiver);
        }
        else {
            gameObject.SendMessage("BeenHit", _dmg, SendMessageOptions.DontRequireReceiver);
        }
        ExitCurrentVehicle();
   }
    
    /// <summary>
    /// The vehicle UI is hidden first. Then the vehicle releases control and places the player
    /// beside it, and then the player's own controls come back. m_VehicleCloseToMe is cleared, so
    /// the player must enter a trigger again, and entering stays blocked for 2 s. With no current
    /// vehicle it still resets the UI and the controls.
    /// </summary>
    public void ExitCurrentVehicle() {
        Debug.Log("ExitCurrentVehicle");
        m_CanEnter = false;
        wg_VehicleController.Instance.SetButtonExit(false);
        wg_VehicleController.Instance.SetMovementJoystick(false);
        wg_VehicleController.Instance.SetButtonShoot(false);

        if (m_CurrentVehicle != null) {
            m_CurrentVehicle.ExitVehicle();
            m_CurrentVehicle = null;
        }
        m_VehicleCloseToMe = null;
        toggleComponents(true);
        Invoke("enableEnterButton", 2f);

        if( PhotonNetwork.room != null) {
            if( photonView != null) {
                photonView.RPC("HidePlayer", PhotonTargets.AllBuffered, false);
                // Pushes the buffered RPC out immediately instead of waiting for the next send
                // cycle.
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
            }
        }
        else {
            HidePlayer(false);
        }
    }

    void enableMyStuff() {
        toggleComponents(true);
    }

    /// <summary>
    /// Keeps only the first driveable collider that carries a bg_Vehicle, and only when the player
    /// is not driving and entering is allowed. Later triggers are ignored until the candidate is
    /// cleared.
    /// </summary>
    void OnTriggerEnter( Collider _other) {
        if (PhotonNetwork.room != null) {
            if (photonView != null && photonView.isMine == false) {
                return;
            }
        }

        if (m_CanEnter == false) {
            return;
        }
        if ( _other.gameObject.CompareTag("driveable")) {
            if(m_CurrentVehicle == null && m_VehicleCloseToMe == null) {
                bg_Vehicle veh = _other.GetComponent<bg_Vehicle>();
                if( veh != null) {
                    m_VehicleCloseToMe = veh;
                }
            }
        }
    }

    /// <summary>
    /// Leaving any driveable trigger clears the candidate and hides the enter button, whether or
    /// not it is the stored vehicle.
    /// </summary>
    void OnTriggerExit( Collider _other) {
        if (PhotonNetwork.room != null) {
            if (photonView != null && photonView.isMine == false) {
                return;
            }
        }

        if (_other.gameObject.CompareTag("driveable") && m_VehicleCloseToMe != null) {
            m_VehicleCloseToMe = null;
            wg_VehicleController.Instance.SetButtonEnter(false);
        }
    }

    /// <summary>
    /// true sets the position relative to the parent, as used while parented to a vehicle. false
    /// uses world space, as used on exit.
    /// </summary>
    public void SetPositionToSeat(Vector3 _Pos, bool _isLocal) {
        if (_isLocal) {
            transform.localPosition = _Pos;
        }
        else {
            transform.position =_Pos;
        }
    }
    public void SetRotationToSeat( Quaternion _Rot, bool _isLocal) {
        if (_isLocal) {
            transform.localRotation = _Rot;
        }
        else {
            transform.rotation = _Rot;
        }

        if (m_Cam != null) {
            m_Cam.transform.localEulerAngles = Vector3.zero;
            // This world-space assignment comes after the local one, so it wins and leaves the
            // camera's world rotation at identity.
            m_Cam.transform.eulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// In single player, null puts the player back under the parent saved at Start. In a room, null
    /// detaches the player to the scene root.
    /// </summary>
    public void SetParent( Transform _parent) {
        if (PhotonNetwork.room == null) {
            if (_parent == null) {
                transform.parent = m_SinglePlayerParent;
            }
            else {
                transform.parent = _parent;
            }
        }
        else {
            transform.parent = _parent;
        }
    }
}
