namespace VELTADEX.Contracts
{
    /// <summary>
    /// Resultado de uma operação, com a mensagem e os dados relacionados.
    /// </summary>
    public interface IResult
    {
        #region Properties

        bool Success { get; set; }
        object RelatedData { get; set; }
        string Message { get; set; }

        #endregion Properties
    }
}
