/*
 * Receives an IProgressUpdateFilter through SetProgressHandler.
 */
namespace melvania.lib.Streaming {
public interface IUpdater {
    void SetProgressHandler(IProgressUpdateFilter f);
}}
