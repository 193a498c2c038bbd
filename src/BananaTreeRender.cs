// Token: 0x02000519 RID: 1305
public class BananaTreeRender : TreeRender
{
}
