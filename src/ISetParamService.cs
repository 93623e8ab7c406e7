/// <summary>
/// Contract for assigning a string value to the parameter named paramName.
/// </summary>
public interface ISetParamService
{
    void SetValueParam(string paramName, string value);
}
