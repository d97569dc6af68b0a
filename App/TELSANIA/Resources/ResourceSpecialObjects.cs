using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
	public static class ResourceSpecialObjects
	{
		public const string Delimiter = "::";
		public const string TypeNameMount = "Mount";
		public const string TypeNameConstraint = "Constraint";

		/// <summary>
		/// Collects mount and constraint points from child names of the form "::Type::...". The
		/// root itself is always added as the default mount.
		/// </summary>
		public static void Gather( IDistributableObject owner, out ResourceMountPointSet mountPoints , out ResourceConstraintSet constraints )
		{
			mountPoints = new ResourceMountPointSet( owner );
			constraints = null;
			
			Transform transform = owner.transform;
			
			// Explicitly add default mount point.
			mountPoints.TryAdd( "DefaultMount".Spliterate(Delimiter), transform );
			
			GatherRecursive( transform, transform, mountPoints, ref constraints );
		}
		
		private static void GatherRecursive( Transform root, Transform transform, ResourceMountPointSet mountPoints, ref ResourceConstraintSet constraints )
		{
			Gather( root, transform, mountPoints, ref constraints );

			foreach( Transform child in transform )
				GatherRecursive( root, child, mountPoints, ref constraints );
		}
		
		private static void Gather( Transform root, Transform transform, ResourceMountPointSet mountPoints, ref ResourceConstraintSet constraints )
		{
			// Escape if this transform is the root.
			Transform parent = transform.parent;
			if( parent == null )
				return;
			
			StringSpliterator spliterator = transform.name.Spliterate( ResourceSpecialObjects.Delimiter );
			
			// Escape if no special object type was specified explicitly.
			if( !( spliterator.MoveNext() && spliterator == "" ) )
			{
				// Check and warn for similarities.
				if( spliterator.Source.StartsWith( ':' ) )
					Debug.LogWarning( mountPoints.Owner.name + " has an object name which starts similar to the special object prefix so it may be a typo: " + spliterator.Source, transform );
				
				return;
			}

			// Do not gather combo names.
			string parentName = parent.name;
			// Skips names like "Parent_3" made of the parent name and a number, which are
			// duplicates of the parent's special name.
			if( spliterator.Source.StartsWith( parentName ) && spliterator.Source.Length >= parentName.Length + 2 && spliterator.Source[parentName.Length] == '_' )
			{
				if( int.TryParse( spliterator.Source[ ( parentName.Length + 1 ) .. ], out _ ) )
					return;
			}
			
			
			// Warn if unable to get the special object type name.
			if( !spliterator.MoveNext() )
				Debug.LogWarning( "Unable to determine special object type of '" + spliterator.Source + "' in '" + mountPoints.Owner.name + "'", transform );
			
			// Switch for special object and put it into the appropriate bucket.
			if( spliterator == TypeNameMount )
				mountPoints.TryAdd( spliterator, transform );

			else // also default to constraint
				ResourceConstraintSet.Parse( root, spliterator, transform, ref constraints );
		}
	}
}
