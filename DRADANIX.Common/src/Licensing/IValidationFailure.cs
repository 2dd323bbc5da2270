namespace DRADANIX.Licensing
{
    /// <summary>
    /// One failed licence check. Implementations show both texts in ToString(), because the
    /// failures are listed without a template.
    /// </summary>
    public interface IValidationFailure
    {
        string Message { get; }
        string HowToResolve { get; }
    }
}
