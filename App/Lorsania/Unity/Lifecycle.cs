/*
 * An empty MonoBehaviour with no behaviour of its own.
 */
using UnityEngine;
using Zenject;

namespace Lorsania.Unity
{
	public class Lifecycle : MonoBehaviour
	{
	}
}
