// Token: 0x0200052F RID: 1327
public class CoconutTreeRender : TreeRender
{
}
