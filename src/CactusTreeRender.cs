// Token: 0x0200051B RID: 1307
public class CactusTreeRender : TreeRender
{
}
