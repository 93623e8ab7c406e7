/// <summary>
/// Contract for showing two clash elements, each given by id and document name.
/// </summary>
public interface IIsolationService
{
    void Isolate(int id1, string doc1, int id2, string doc2);
}
