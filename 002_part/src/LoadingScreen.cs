/*
 * Widens a loading bar in proportion to curProgress, which is set elsewhere. Once it reaches 1, it
 * places the player four units above the highest block in the world's centre column, enables the
 * play objects and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour {

    public Transform player;
    public Generator generator;

    public RectTransform loadingBar;
    public float curProgress = 0;

    public float maxWidth = 200;

    public Text text;

    public GameObject PlayObjects;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        loadingBar.sizeDelta = new Vector2(maxWidth * curProgress, 10);

        if (curProgress >= 1) {
            // Scanning from the top down, the first non-empty block found is the surface; row 0 is
            // never checked.
            for(int y = (int)(generator.worldSize.y - 1); y > 0; y--) {
                if(generator.GetBlock(new Vector3(generator.worldSize.x / 2, y, generator.worldSize.z / 2)) != BlockType.None) {
                    player.position = new Vector3(generator.worldSize.x / 2, y + 4, generator.worldSize.z / 2);
                    player.gameObject.SetActive(true);
                    break;
                }
            }
            PlayObjects.SetActive(true);
            Destroy(this.gameObject);
        }
	}
}
