using UnityEngine;

public class wg_DestroyPlayerOnQuit : MonoBehaviour {

    public void LoadScene() {
        if( PhotonNetwork.room != null) {
            Debug.Log("LoadScene " + PhotonNetwork.room.name);
            photon_mainmenu pht_mm = photon_mainmenu.Instance;
            if( pht_mm != null) {
                pht_mm.RemovePlayer();
            }
        }
        else {
            //singleplayer
            bg_EnterVehicle eneteeee = FindObjectOfType<bg_EnterVehicle>();
            if( eneteeee != null) {
                eneteeee.ExitCurrentVehicle();
            }
            else {
                Debug.LogError("Cant find VE on Player");
            }
        }
    }
}
