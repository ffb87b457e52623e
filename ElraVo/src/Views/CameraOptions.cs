namespace ElraVo.Views
{
    /// <summary>
    /// Which camera a CameraView asks for. The value is used as an index into the platform's camera
    /// id list, where the rear camera comes first (values chosen).
    /// </summary>
    public enum CameraOptions
    {
        Rear = 0,
        Front = 1
    }
}
