/*
 * String tags for the "node_type" field: each node class passes one to its base constructor, so
 * serialized output tells node kinds apart by these values.
 */
namespace Prioritize.ARNodes
{
    public class TypeNames
    {
        public static string ClassType => "CLASS";
        public static string FileType => "FILE";
        public static string MethodType => "METHOD";
        public static string AssignmentType => "ASSIGNMENT";
        public static string MemberExprType => "MEMBER_EXPRESSION";
        public static string MethodInvocationType => "METHOD_INVOCATION";
        public static string IdentifierType => "IDENTIFIER";
        public static string LiteralType => "LITERAL";
        public static string ImportType => "IMPORT";
        public static string Return => "RETURN";
    }
}
