using HybridStore.API;
using HybridStore.API.Config;

namespace HybridStore.Server;
/// <summary>
/// Interface for hybridstore jobs
/// </summary>
internal interface IHybridStoreJob
{
    /// <summary>
    /// Called with the job name, the owning server and the job settings.
    /// </summary>
    void Init(string name, HybridStoreServer server, HybridStoreJob jobConfig);

    /// <summary>
    /// Start job scheduler
    /// </summary>
    void StartScheduler();

    /// <summary>
    /// Stop job scheduler
    /// </summary>
    /// <param name="wait">Wait for stop</param>
    void StopScheduler(bool wait);

    /// <summary>
    /// Actual job status
    /// </summary>
    JobStatus Status { get; }

    /// <summary>
    /// Job unique ID
    /// </summary>
    int JobId { get; }

    /// <summary>
    /// Job configuration
    /// </summary>
    HybridStoreJob JobConfig { get; }
}
