/// <summary>
/// Converts points between a transform's local space and world space using only its position and
/// rotation, so any scale on the transform is ignored.
/// </summary>
public static class TransformExtensions
{
	public static UnityEngine.Vector3 TransformPointUnscaled( this UnityEngine.Transform transform, UnityEngine.Vector3 position )
	{
		var localToWorldMatrix = UnityEngine.Matrix4x4.TRS( transform.position, transform.rotation, UnityEngine.Vector3.one );
		return localToWorldMatrix.MultiplyPoint3x4( position );
	}
	
	public static UnityEngine.Vector3 InverseTransformPointUnscaled( this UnityEngine.Transform transform, UnityEngine.Vector3 position )
	{
		// Inverts the same unscaled matrix, so this undoes TransformPointUnscaled.
		var worldToLocalMatrix = UnityEngine.Matrix4x4.TRS( transform.position, transform.rotation, UnityEngine.Vector3.one ).inverse;
		return worldToLocalMatrix.MultiplyPoint3x4( position );
	}
}
