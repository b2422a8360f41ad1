/*
 * Declares an empty installer class in the CyraVia.Installer namespace, with no members or
 * behavior.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Experimental.Rendering;

namespace CyraVia
{
	namespace Installer
	{
		public class PackageInstaller 
		{
		}
	}
}
