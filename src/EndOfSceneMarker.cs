/*
 * Empty marker; DynamicSceneManager reads its position as a linked level's end point.
 */
using UnityEngine;

public class EndOfSceneMarker : MonoBehaviour
{


}
