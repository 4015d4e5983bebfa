using System;
using System.Collections.Generic;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Beldero.Utils
{
	public static partial class ObjectUtils
	{
		// destroys obj (a Transform: its GameObject); false when there was nothing
		public static bool TryDestroy( this Object obj ){
			// Unity's overloaded ==, so an object that is already destroyed also returns false.
			if( obj == null ){
				return false;
			}
			var tfm = obj as Transform;
			// A Transform cannot be destroyed on its own, so its GameObject is destroyed instead.
			if( tfm != null ){
				obj = tfm.gameObject;
			}
			// Destroy takes effect at the end of the frame, so the object still exists until then.
			// In edit mode DestroyImmediate is needed.
			if( Application.isPlaying ){
				Object.Destroy( obj );
			}else{
				Object.DestroyImmediate( obj );
			}
			return true;
		}

		// destroys obj and returns null: `x = x.Dispose();`
		public static T Dispose<T>( this T obj ) where T : Object
		{
			// This works on null too and returns null, so x = x.Dispose() always clears the
			// reference.
			obj.TryDestroy();
			return null;
		}

		public static void ResetToParent( this Transform tfm, Transform parent ){
			// The parent is set first, so the values below are relative to the new parent.
			tfm.parent = parent;
			tfm.localPosition = Vector3.zero;
			tfm.localRotation = Quaternion.identity;
			tfm.localScale = Vector3.one;
		}

		public static T EnsureComponent<T>( this GameObject obj ) where T : Component
		{
			T c = obj.GetComponent<T>();
			if( c == null ){
				c = obj.AddComponent<T>();
			}
			return c;
		}

		public static T EnsureComponent<T>( this Component component ) where T : Component
		{
			return component.gameObject.EnsureComponent<T>();
		}

		// dst null: a new copy; else dst gets src's shader, properties and queue
		public static Material CopyMaterial( this Material src, Material dst = null ){
			if( dst == null ){
				return new Material( src );
			}
			dst.shader = src.shader;
			dst.CopyPropertiesFromMaterial( src );
			// This is set after the shader and properties, so src's queue is the one that remains.
			dst.renderQueue = src.renderQueue;
			return dst;
		}

		public static Mesh GetMesh( this GameObject obj ){
			var mf = obj.GetComponent<MeshFilter>();
			return mf != null ? mf.sharedMesh : null;
		}

		// dst shows the same mesh with the same materials
		public static void CloneMeshAndRenderer( this GameObject src, GameObject dst ){
			var mf = src.GetComponent<MeshFilter>();
			if( mf != null ){
				dst.EnsureComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
			}
			var mr = src.GetComponent<MeshRenderer>();
			if( mr != null ){
				var dst_mr = dst.EnsureComponent<MeshRenderer>();
				// The material assets themselves are shared, not copied.
				dst_mr.sharedMaterials = mr.sharedMaterials;
				dst_mr.enabled = mr.enabled;
			}
		}

		// root and all its descendants (inactive too), parents first
		public static void WalkHierarchy( this Transform root, Action<Transform> action ){
			action( root );
			// childCount is read on every pass, so an action that adds or removes children changes
			// which children are visited.
			for( int i = 0; i < root.childCount; ++i ){
				WalkHierarchy( root.GetChild( i ), action );
			}
		}

		public static void WalkHierarchy<T>( this Transform root, Action<T> action ) where T : Component
		{
			WalkHierarchy( root, delegate( Transform tfm ){
				foreach( T c in tfm.GetComponents<T>() ){
					action( c );
				}
			} );
		}

		// the nearest descendant whose path below root ends with path ("/a/b/")
		public static Transform FindPartial( this Transform root, string path ){
			// The search is breadth-first, so the shallowest match wins and root itself is never
			// tested. For root/a/b the child path is "/a/b/". The path "b/" also matches "/ab/",
			// whereas "/b/" matches only a child named b.
			var queue = new Queue<KeyValuePair<Transform, string>>();
			queue.Enqueue( new KeyValuePair<Transform, string>( root, "/" ) );
			while( queue.Count > 0 ){
				var kv = queue.Dequeue();
				for( int i = 0; i < kv.Key.childCount; ++i ){
					Transform child = kv.Key.GetChild( i );
					string child_path = kv.Value + child.name + "/";
					if( child_path.EndsWith( path ) ){
						return child;
					}
					queue.Enqueue( new KeyValuePair<Transform, string>( child, child_path ) );
				}
			}
			return null;
		}

		// "root/parent/name"
		public static string HierarchyPath( this Transform tfm ){
			// The result has no leading slash and includes the root's name.
			string path = tfm.name;
			for( Transform p = tfm.parent; p != null; p = p.parent ){
				path = p.name + "/" + path;
			}
			return path;
		}

		public static void SetComponentEnabled( this Component component, bool enable ){
			// Only Behaviour, Renderer and Collider have an enabled flag. Any other component is
			// left unchanged.
			if( component is Behaviour ){
				( (Behaviour)component ).enabled = enable;
			}else if( component is Renderer ){
				( (Renderer)component ).enabled = enable;
			}else if( component is Collider ){
				( (Collider)component ).enabled = enable;
			}
		}

		// show / hide: the renderers of obj (children: and of its children),
		// solid: their colliders too, all: every other component that can be switched
		public static void EnableAllComponents( GameObject obj, bool enable, bool all = false, bool solid = true, bool children = true ){
			// Passing true includes inactive children.
			Component[] components = children ? obj.GetComponentsInChildren<Component>( true ) : obj.GetComponents<Component>();
			foreach( Component c in components ){
				// Colliders follow solid only, even when all is true.
				if( c is Collider ? solid : ( c is Renderer || all ) ){
					c.SetComponentEnabled( enable );
				}
			}
		}
	}
}
