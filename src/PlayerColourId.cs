/// <summary>
/// Values run from Blue (0) to Special4 (12).
/// </summary>
public enum PlayerColourId
{
    Blue, 
    Red, 
    Green, 
    Purple, 
    Pink, 
    Yellow, 
    Orange, 
    Brown,
    Black,
    Special1,	// Custom Addition.
    Special2,	// Custom Addition.
    Special3,	// Custom Addition.
    Special4	// Custom Addition.
}
