namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation
{
    /// <summary>
    /// The active release and the release whose notes the user chose not to see again, if any.
    /// </summary>
    public class ReleaseDocumentationStateDto
    {
        public int UserId { get; set; }
        public string ActiveVersion { get; set; }
        public string HiddenVersion { get; set; }
    }
}
