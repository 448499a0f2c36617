/// <summary>
/// Selects whether a camera capture returns a thumbnail or a full-size photo.
/// </summary>
public enum AN_CameraCaptureType {
	Thumbnail 					 = 0,
	FullSizePhoto				 = 1
}
