/// <summary>
/// Effect a dragged tool plays on its own object after it is used on the patient.
/// </summary>
public interface IDragItemAnim
{
    void Play();
}
