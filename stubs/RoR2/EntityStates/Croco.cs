// Stand-in for Risk of Rain 2 (EntityStates): the Acrid states the mod reads.
namespace EntityStates.Croco;

public class FireSpit : EntityState { }
public class Breath : EntityState { }
