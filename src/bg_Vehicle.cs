/*
 * Drivable vehicle that seats one bg_EnterVehicle driver and fires its barrels. Seats register
 * through AddSeat. EnterVehicle claims control through wg_PhotonRemoteDisabler, picks a random
 * seat, parents the driver to the vehicle, and detaches and activates the vehicle camera. Update
 * then reapplies the seat's local pose to the driver every frame. ExitVehicle undoes this and
 * places the driver at the seat plus m_PlayerResetOffset, while Fire sends a shared payload to
 * every client's barrels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class bg_Vehicle : Photon.MonoBehaviour {

	wg_HoverControl m_HoverController;
	/// <summary>
	/// Created on first use, so AddSeat works whether it runs before or after Start.
	/// </summary>
	public ArrayList m_Seats;

	/// <summary>
	/// World-space offset added to the seat position when placing the driver on exit.
	/// </summary>
	public Vector3 m_PlayerResetOffset;
    public GameObject m_VehicleCam;
    public wg_PhotonRemoteDisabler m_PhotonRDisabler;
    int m_DriverId = 0;

    /// <summary>
    /// Damage value packed into each networked shot. Single player overrides it to 1.
    /// </summary>
    public int m_MaxDmg = 1;
    /// <summary>
    /// Shot spread. Each Euler component of the random rotation lies between -m_ErrorAngle and
    /// m_ErrorAngle degrees, for example ±0.5 at the default.
    /// </summary>
    public float m_ErrorAngle = 0.5f;

    //works out which material to choose by index in array
    int m_DriverSkinIdx = 0;
    /// <summary>
    /// Indexed by DriverSkinIdx, so it must hold an entry for every index that is assigned.
    /// </summary>
    public Material[] m_PlayerSkins;
    public SkinnedMeshRenderer m_DriverSkin;

	//On PhotonPlayer.EnterVehicle Assign PerSonalInformation here so I dont have to keep doing FindComponent
	public bg_EnterVehicle m_CurrentDriverScript;
	bg_VehicleSeat m_CurrentSeat;
    public Collider m_ColliderToIgnor;
    /// <summary>
    /// Visible driver model, shown while DriverID is positive.
    /// </summary>
    public GameObject m_Driver;

    /// <summary>
    /// Setting a positive id shows m_Driver, and zero or a negative id hides it. bg_EnterVehicle
    /// reads this value to decide whether to offer the enter button.
    /// </summary>
    public int DriverID {
        get {
            return m_DriverId;
        }
        set {
            m_DriverId = value;

            if( m_DriverId > 0) {
                if (m_Driver != null) {
                    m_Driver.SetActive(true);
                }
            }
            else {
                if( m_Driver != null) { 
                    m_Driver.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Write-only. It sets the driver model's material to the m_PlayerSkins entry at the given
    /// index.
    /// </summary>
    public int DriverSkinIdx {
        set {
            m_DriverSkinIdx = value;

            if( m_DriverSkin != null) {
                m_DriverSkin.material = m_PlayerSkins[m_DriverSkinIdx];
            }
        }
    }

	// Use this for initialization
	void Start () {
        // The vehicle starts with hover control off and its camera hidden until a driver enters.
        initSeatsArray();
		m_HoverController = GetComponent<wg_HoverControl>();
        m_PhotonRDisabler = GetComponent<wg_PhotonRemoteDisabler>();
        m_VehicleCam.SetActive(false);

        m_HoverController.m_CanControl = false;
	}
	
	// Update is called once per frame
	void Update () {
        // Reseats the driver each frame from the seat's local pose. Because the driver is parented
        // to the vehicle, this matches the seat only when the seat is a direct child of the
        // vehicle.
        if (m_CurrentDriverScript != null) {
            if (m_CurrentSeat != null) {
                m_CurrentDriverScript.SetPositionToSeat(m_CurrentSeat.GetTransform().localPosition, true);
                m_CurrentDriverScript.SetRotationToSeat(m_CurrentSeat.GetTransform().localRotation, true);
            }
        }
	}

	/// <summary>
	/// Claims control with the local Photon player id, or with 1 in single player, together with
	/// the driver's skin index. Without a hover controller it returns after recording the driver,
	/// and the driver is not seated.
	/// </summary>
	public void EnterVehicle( bg_EnterVehicle _PlayerEnterVehicle) {
        Debug.Log("EnterVehicle");
        if ( m_PhotonRDisabler != null) {
            if ( PhotonNetwork.room != null) {
                m_PhotonRDisabler.TakeControlOfVehicle(PhotonNetwork.player.ID, _PlayerEnterVehicle.PLAYER_SKIN_IDX);
            }
            else {
                m_PhotonRDisabler.TakeControlOfVehicle(1, _PlayerEnterVehicle.PLAYER_SKIN_IDX);
            }
        }

        m_CurrentDriverScript = _PlayerEnterVehicle;

        if (m_HoverController == null) {
            return;
        }
        initSeatsArray();
        m_HoverController.m_CanControl = true;
        // Random.Range with int arguments excludes the upper bound, so with 3 seats idx is 0, 1 or
        // 2. At least one seat must have registered.
        int idx = Random.Range(0, m_Seats.Count);
        m_CurrentSeat = (bg_VehicleSeat)m_Seats[idx];

        m_CurrentDriverScript.SetParent(this.transform);

        if (m_CurrentSeat != null) {
            m_CurrentDriverScript.SetPositionToSeat(m_CurrentSeat.GetTransform().localPosition, true);
            m_CurrentDriverScript.SetRotationToSeat(m_CurrentSeat.GetTransform().localRotation, true);
        }

        if (m_VehicleCam != null) {
            m_VehicleCam.transform.parent = null;
            m_VehicleCam.SetActive(true);
        }
	}

	/// <summary>
	/// In a room, control is released through the disabler and the message is sent immediately. In
	/// single player DriverID is set to 0, which hides the driver model. The driver is placed
	/// upright, taking only the vehicle's yaw, and the camera goes back under the vehicle.
	/// </summary>
	public void ExitVehicle() {
		m_HoverController.m_CanControl = false;
        if ( PhotonNetwork.room != null) {
                if (photonView != null && m_PhotonRDisabler != null) {
                    m_PhotonRDisabler.ReleaseControl();
                    PhotonNetwork.networkingPeer.SendOutgoingCommands();
                }
        }
        else {
            DriverID = 0;
        }

		if (m_CurrentDriverScript != null) {
            m_CurrentDriverScript.SetParent(null);
			m_CurrentDriverScript.SetPositionToSeat(m_CurrentSeat.GetTransform().position + m_PlayerResetOffset, false);
			Quaternion rot = Quaternion.Euler(0, transform.eulerAngles.y, 0);
			m_CurrentDriverScript.SetRotationToSeat(rot, false);
			m_CurrentDriverScript = null;
			m_CurrentSeat = null;
		}
        m_VehicleCam.SetActive(false);
        m_VehicleCam.transform.parent = this.transform;
	}

    /// <summary>
    /// Ejects the driver with 5 damage credited to _lastShooterID. It does nothing when there is no
    /// driver.
    /// </summary>
    public void ForceExit( int _lastShooterID) {
        if( m_CurrentDriverScript != null) {
            m_CurrentDriverScript.ExitAndRxDamage(_lastShooterID, 5f);
        }
    }

    [RPC]
    public void setPlayerID( int _driverid, int _matIndx) {
    }

    public void AddSeat( bg_VehicleSeat _seat) {
        initSeatsArray();
        m_Seats.Add(_seat);
    }

    void initSeatsArray() {
        if (m_Seats == null) {
            m_Seats = new ArrayList();
        }
    }

    public wg_barrel[] m_Barrels;

    public void Fire() {
        // The random int (1 to 999999) and the spread are drawn once on the firing client and sent
        // in the payload, so every client uses the same values. Payload order is player id, random
        // int, damage, spread.
        int randInt = Random.Range(1, 1000000);
        Quaternion errorAdjust = Quaternion.Euler(Random.insideUnitSphere * m_ErrorAngle);

        object [] data= new object[4] {PhotonNetwork.player.ID, randInt, m_MaxDmg, errorAdjust };
        if ( PhotonNetwork.room != null) {
            if ( photonView != null) {
                photonView.RPC("FireRPC", PhotonTargets.All, data);
            }
        }
        else {
            data[2] = 1;
            FireRPC(data);
        }
    }

    /// <summary>
    /// In a room this runs on every client. Each barrel receives the same payload and this
    /// vehicle's name.
    /// </summary>
    [RPC]
    public void FireRPC( object [] _data) {
        StartCoroutine( fireBarrels(_data));
    }

    IEnumerator fireBarrels( object [] _data) {
        if (m_Barrels == null) {
            yield break;
        }

        for( int i = 0; i < m_Barrels.Length; i++) {
            m_Barrels[i].Fire(_data, gameObject.name);
        }

        yield return null;
    }

    public void DisableVehicle() {
        //unbreakable for now
    }

    /// <summary>
    /// A vehicle without a photonView counts as a scene object.
    /// </summary>
    public bool IsSceneVehicle() {
        bool isSceneObj = true;
        if( photonView != null) {
            isSceneObj = photonView.isSceneView;
        }

        return isSceneObj;
    }

    /// <summary>
    /// Returns 0 when there is no photonView or the view has no owner.
    /// </summary>
    public int GetOwnerID() {
        int ownerID = 0;

        if ( photonView != null) {
            if( photonView.owner != null) {
                ownerID = photonView.owner.ID;
            }
            else {
                Debug.Log("Vehicle PUN owner is null");
            }
        }
        return ownerID;
    }

    public void SwapControlToMC() {
        if( m_PhotonRDisabler != null) {
            m_PhotonRDisabler.SwapViewIdToMC();
        }
    }
}
