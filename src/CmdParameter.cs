namespace Quadabex.Library
{
    /// <summary>
    /// One named value bound to a command, such as @name in "INSERT INTO T (Name) VALUES (@name)".
    /// </summary>
    public class CmdParameter
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
