/*
 * Entity of three strings. Dependent and Path have private setters, so outside code can set them
 * only through the three-argument constructor; Antecedent stays publicly settable.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.PassTheHash
{
    public class LogonUserEntity
    {
        public LogonUserEntity()
        {
        }

        public LogonUserEntity(string dependent, string path, string antecedent)
        {
            Dependent = dependent;
            Path = path;
            Antecedent = antecedent;
        }

        public string Dependent { get; private set; }

        public string Path { get; private set; }

        public string Antecedent { get; set; }

    }
}
