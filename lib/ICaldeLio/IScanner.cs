namespace ICaldeLio
{
    /// <summary>
    /// A spherical scanner with the common scanner operations (SPHScanner); the model reaches its
    /// log object and its spherical operations through one reference.
    /// </summary>
    public interface IScanner : IScannerBase, IScannerSpherical
    {
    }
}
