/*
 * Keeps a shared vehicle consistent across a Photon room by storing its view ID, driver ID and
 * driver skin index as room custom properties. Calls that change control only write those
 * properties. The property-changed callback, and Start for state already present, then applies
 * them on every client. Applying them enables or disables the listed control scripts and the
 * rigidbody's physics. Ownership moves to the driver. The master client reclaims the vehicle when
 * its driver is no longer in the room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class wg_PhotonRemoteDisabler : MonoBehaviour
{
	public PhotonView m_PV = null;
	public MonoBehaviour[] m_MBsToDisable;
	public Rigidbody m_RB = null;

	bg_Vehicle	m_Vehicle;

	string 		m_RP_Key_VehicleViewID;
	string 		m_RP_Key_VehicleDriverID;
	string 		m_RP_Key_VehicleDriverSkinIdx;

	float m_FixTimer = 10.0f;

	void Awake()
	{
		// Keys are built from the object's name, so two vehicles with the same name would share,
		// and overwrite, the same room properties.
		m_RP_Key_VehicleViewID 		= string.Format("{0}_ViewID", 				gameObject.name);
		m_RP_Key_VehicleDriverID 	= string.Format("{0}_DriverID", 			gameObject.name);
		m_RP_Key_VehicleDriverSkinIdx 	= string.Format("{0}_DriverSkinIdx", 		gameObject.name);
		
	}

	void Start()
	{
		

		if( m_RB == null)
		{
			m_RB = GetComponent<Rigidbody>();
		}

		m_Vehicle = GetComponent<bg_Vehicle>();

		/////////////////////
		/// Init room props
		/// 
		if (PhotonNetwork.room != null)
		{
			// Applying existing room properties here lets a client that joins later pick up the
			// current view ID, driver and skin.
			setRoomProp_VehicleViewID( PhotonNetwork.room.customProperties );
			setRoomProp_VehicleDriverID( PhotonNetwork.room.customProperties );
			setRoomProp_VehicleDriverSkinIdx( PhotonNetwork.room.customProperties );
		}
		
		StartCoroutine( fixvehicles());

	}

	IEnumerator fixvehicles()
	{
		while( true)
		{
			yield return new WaitForSeconds(m_FixTimer);

			

			/// Check if we can find the driver
			/// 

			if( m_Vehicle != null && m_Vehicle.DriverID > 0)
			{
				bool didFindOwner = false;

				foreach( PhotonPlayer pp in PhotonNetwork.playerList)
				{
					if( pp != null && pp.ID == m_Vehicle.DriverID)
					{
						didFindOwner = true;
					}
				}
				if (!didFindOwner)
				{
					Debug.Log(gameObject.name + " Couldnt find owner " + m_Vehicle.DriverID);
					// Clearing the driver and skin through room properties makes every client drop
					// control when the callback arrives.
					setRoomProp( m_RP_Key_VehicleDriverID, 0);
					setRoomProp( m_RP_Key_VehicleDriverSkinIdx, 0);
				}
			}

		}
	}


	void Update()
	{
		// Only clients that don't own this view run the per-frame driver check. The owner skips
		// it.
		if( PhotonNetwork.room != null && m_PV != null && m_PV.isMine == false)
		{
			if(m_Vehicle)
			{
				checkMC(m_Vehicle.DriverID);
			}

			return;
		}
	}

	/// <summary>
	/// Turning the listed scripts off and making the rigidbody kinematic stops a non-driver's
	/// physics from fighting the synced transform. When control is lost, shared controller input is
	/// reset.
	/// </summary>
	void setControl( bool IsDriver)
	{
		foreach( MonoBehaviour itrMB in m_MBsToDisable)
		{
			itrMB.enabled = IsDriver;
		}

		m_RB.isKinematic = !IsDriver;

		if( !IsDriver )
		{
			wg_VehicleController inst = wg_VehicleController.Instance;
			if( inst != null)
			{
				inst.ResetAll();
			}
		}
	}


	public void TakeControlOfVehicle( int _driverID, int _skinIdx)
	{

		// Online, nothing changes locally here. The new view ID, driver and skin take effect when
		// the property change comes back through OnPhotonCustomRoomPropertiesChanged.
		if ( PhotonNetwork.room != null)
		{
			if( m_PV != null)
			{
				int newViewID = PhotonNetwork.AllocateViewID();

				
				
				setRoomProp( m_RP_Key_VehicleViewID, newViewID);
				setRoomProp( m_RP_Key_VehicleDriverID, _driverID);
				setRoomProp( m_RP_Key_VehicleDriverSkinIdx, _skinIdx);

			}
		}
		else
		{
			// Offline there is no room to sync through, so the driver is set and control granted
			// at once.
			m_Vehicle.DriverID = _driverID;
			m_Vehicle.DriverSkinIdx = _skinIdx;
			
			setControl(true);
		}
	}

	public void ReleaseControl( )
	{
		// setRoomProp does nothing without a room, so this has no effect offline.
		setRoomProp( m_RP_Key_VehicleDriverID, 0);
	}

	/// <summary>
	/// Gives the vehicle a fresh view ID allocated by this client and clears its driver. It is
	/// called from checkMC only on the master client.
	/// </summary>
	public void SwapViewIdToMC()
	{
		int newViewID = PhotonNetwork.AllocateViewID();
		
		
		
		setRoomProp( m_RP_Key_VehicleViewID, newViewID);
		setRoomProp( m_RP_Key_VehicleDriverID, 0);
		setRoomProp( m_RP_Key_VehicleDriverSkinIdx, 0);
	}

	/// <summary>
	/// Sends a one-key property update. Without a room the hashtable is built but never sent.
	/// </summary>
	void setRoomProp( object _key, object _val )
	{
		
		ExitGames.Client.Photon.Hashtable setProp = new ExitGames.Client.Photon.Hashtable();
		
		setProp.Add(_key, _val);

		
		if (PhotonNetwork.room != null)
		{
			PhotonNetwork.room.SetCustomProperties(setProp);
		}
	}

	void setRoomProp_VehicleViewID( ExitGames.Client.Photon.Hashtable _propsThatChanged )
	{
		if( PhotonNetwork.room != null && m_PV != null)
		{
			if (_propsThatChanged.ContainsKey( m_RP_Key_VehicleViewID ) )
			{
				int newViewID = (int)_propsThatChanged[m_RP_Key_VehicleViewID];
				// Changing the view ID re-binds this PhotonView so it matches the ID stored in the
				// room.
				m_PV.viewID = newViewID;
			}
		}
	}

	void setRoomProp_VehicleDriverID( ExitGames.Client.Photon.Hashtable _propsThatChanged )
	{
		if( PhotonNetwork.room != null && m_PV != null)
		{
			if (_propsThatChanged.ContainsKey( m_RP_Key_VehicleDriverID ) )
			{
				int newDriverID = (int)_propsThatChanged[m_RP_Key_VehicleDriverID];
				m_Vehicle.DriverID = newDriverID;

				// A positive ID grants control only when this client owns the view and is itself
				// the driver. Every other case disables control.
				if( newDriverID > 0)
				{
					if (m_PV != null)
					{
								
						if( m_PV.isMine)
						{

							if( newDriverID == PhotonNetwork.player.ID)
							{
								m_PV.TransferOwnership( PhotonNetwork.player.ID);
									
								setControl(true);
							}
							else
							{
								Debug.Log(gameObject.name + " Is Mine, but im not the driver, Driver ID = " + newDriverID);

								setControl(false);
							}
						}
						else
						{
							setControl(false);
						}
					}

					/// Check if we can find the driver
					
					checkMC(newDriverID);
				}
				else
				{
					setControl(false);
				}
			}
		}
	}

	void setRoomProp_VehicleDriverSkinIdx( ExitGames.Client.Photon.Hashtable _propsThatChanged )
	{
		if( PhotonNetwork.room != null && m_PV != null)
		{
			if (_propsThatChanged.ContainsKey( m_RP_Key_VehicleDriverSkinIdx ) )
			{
				int newDriverSkinIdx = (int)_propsThatChanged[m_RP_Key_VehicleDriverSkinIdx];
				m_Vehicle.DriverSkinIdx = newDriverSkinIdx;
				
			}
		}
	}

	/// <summary>
	/// If no player in the room has this ID and this client is the master client, the vehicle is
	/// reclaimed. Other clients only look.
	/// </summary>
	void checkMC(  int newDriverID)
	{
		/// Check if we can find the driver

		bool didFindOwner = false;
		
		foreach( PhotonPlayer pp in PhotonNetwork.playerList)
		{
			if( pp != null && pp.ID == newDriverID)
			{
				didFindOwner = true;
				break;
			}
		}
		
		if (!didFindOwner)
		{
			if( PhotonNetwork.isMasterClient)
			{
				SwapViewIdToMC();
			}
		}
	}


	void OnPhotonCustomRoomPropertiesChanged( ExitGames.Client.Photon.Hashtable _propsThatChanged )
	{


		/// update viewid
		/// 
		setRoomProp_VehicleViewID( _propsThatChanged );

		
		/////
		/// driver id
		setRoomProp_VehicleDriverID( _propsThatChanged);
	

		/////
		/// driver skin idx
		setRoomProp_VehicleDriverSkinIdx( _propsThatChanged);



	}

}
