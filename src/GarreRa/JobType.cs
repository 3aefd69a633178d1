namespace GarreRa
{
    /// <summary>
    /// The implicit values 0, 1 and 2 follow declaration order, so reordering renumbers them.
    /// </summary>
    public enum JobType
    {
        DetectDevice,
        ApproveSettings,
        Flash
    }
}
