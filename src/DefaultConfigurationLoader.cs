/*
 * At startup, replaces the global default connect configuration with the assigned asset, if one is
 * set.
 */
using Interaction;
using UnityEngine;

public class DefaultConfigurationLoader : MonoBehaviour
{
	[SerializeField]
	private ConnectConfiguration defaultConnectConfiguration;

	private void Awake()
	{
		if (defaultConnectConfiguration)
			ConnectConfiguration.Default = defaultConnectConfiguration;
	}
}
