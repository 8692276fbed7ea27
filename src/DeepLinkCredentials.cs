/*
 * Holds a player key and a password hash as plain inspector fields.
 */
using UnityEngine;

public class DeepLinkCredentials : MonoBehaviour {
    public string playerKey;
    public string passwordHash;
}
