/*
 * Two enums with explicit values starting at 1, so zero matches no named member.
 */
namespace FCom {

    public enum enumFComDataKind {
        SingleDW = 1,
        MultipleDW = 2
    }
    public enum enumStatusJob {
        NovaNetBusy = 1
    }
}
