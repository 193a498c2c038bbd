// Token: 0x02000518 RID: 1304
public class AppleTreeRender : TreeRender
{
}
