// Stand-in for the GPU management native plug-in: there is no GPU here, so the priority is only kept.
public static partial class GPUManagementPlugin
{
    public static int Priority { get; private set; }

    public static void SetGPUPriority(int priority)
    {
        Priority = priority;
    }
}
