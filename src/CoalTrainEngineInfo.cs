/// <summary>
/// The coal-fired engine (TrainEngineID.COAL, byte 0 in SerialiseFactory).
/// </summary>
public class CoalTrainEngineInfo : TrainEngineInfo
{
}
