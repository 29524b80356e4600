namespace ProMISe.Database.Entities
{
    /// <summary>
    /// Id has a public setter, so implementers must allow outside assignment.
    /// </summary>
    public interface IEntity
    {
        int Id { get; set; }
    }
}
