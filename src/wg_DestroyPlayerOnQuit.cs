/*
 * Handles leaving the game. In a Photon room it asks the main menu to remove the player, and in
 * single player it ejects the player from any vehicle.
 */
using UnityEngine;

public class wg_DestroyPlayerOnQuit : MonoBehaviour {

    public void LoadScene() {
        if( PhotonNetwork.room != null) {
            Debug.Log("LoadScene " + PhotonNetwork.room.name);
            photon_mainmenu mainMenu = photon_mainmenu.Instance;
            if( mainMenu != null) {
                mainMenu.RemovePlayer();
            }
        }
        else {
            //singleplayer
            bg_EnterVehicle enterVehicle = FindObjectOfType<bg_EnterVehicle>();
            // Logs an error when the scene has no bg_EnterVehicle.
            if( enterVehicle != null) {
                enterVehicle.ExitCurrentVehicle();
            }
            else {
                Debug.LogError("Cant find VE on Player");
            }
        }
    }
}
