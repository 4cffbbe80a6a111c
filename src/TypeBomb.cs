/*
 * Holds one bomb shape as per-cell heights, typed codes and colors, plus a Sprite3D generated from
 * them. The constructor derives heights and the editable-cell mask from the pattern strings and
 * builds the sprite. index3D is handed to the generator, and TypeChar and SetCursorPos use it to
 * map a grid cell to sprite elements.
 */
using UnityEngine;
using System.Collections.Generic;

public class TypeBomb {
    public float[,] heights;
    public string[] pattern;
    public Color[,] colors;
    public char[,] codes;
    public Sprite3D sprt3d;
    public Dictionary<Vector2Int,int> index3D = new Dictionary<Vector2Int, int>();
    public string[] editPattern;
    public int cols =16;
    public int rows =16;
    public int charsCount;
    
    /// <summary>
    /// Every row must be at least as long as the first, which sets cols. A cell's height is its
    /// character's position in chs plus 1, so '0' gives 1, '9' gives 10 and 'A' gives 11. A space
    /// or any character not in chs gives 0, meaning no block, a ' ' (locked) cell in editPattern,
    /// and no count in charsCount.
    /// </summary>
    public TypeBomb(string[] ptrn){
        int pw = ptrn[0].Length;
        int ph = ptrn.Length;
        cols = pw;
        rows = ph;
        pattern = ptrn;
        string chs = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        
        heights = new float[rows,cols];
        colors = new Color[rows,cols];
        codes = new char[rows,cols];
        editPattern = new string[rows];
        for(int y=0;y<rows;y++){
            editPattern[y]="";
            for(int x=0;x<cols;x++){
                heights[y,x]=((float)chs.IndexOf(ptrn[y][x]))+1;
                editPattern[y]+=((heights[y,x]>0)?'.':' ');
                colors[y,x]=Globals.COLOR_CREY_1;
                codes[y,x]='.';
                if(heights[y,x]>0){
                    charsCount++;
                }
            }
        }
        sprt3d = new Sprite3D(18f, 15f, 10f);
        sprt3d.dRotVector = new Vector3(-12f, -40f, 0f);
        sprt3d.rotFlag = true;
        sprt3d.lightFlag = true;
        sprt3d.lightVector = new Vector3(10f, 5f, -30f);
        sprt3d.havePointLight = true;
        sprt3d.pointColor = Globals.HEX2Color("ff8800");
        sprt3d.minColorK = 0.8f;
        sprt3d.pointLightPos = new Vector3(-10f, 5f, 20f);
        sprt3d.zShadeFlag = true;
        sprt3d.zShadeFactor = 3f;
        
        sprt3d.GenerateByHeights(heights,colors,codes,index3D,false);
    }
    
    /// <summary>
    /// Updates the grid arrays and the matching sprite element. The dictionary indexer throws for a
    /// cell with no index3D entry, and both callers check for '.' first.
    /// </summary>
    public void TypeChar(int col, int row, int ch, Color c){
        codes[row,col]=(char)ch;
        colors[row,col]=c;
        sprt3d.codes[index3D[new Vector2Int(col,row)]]=ch;
        sprt3d.colors[index3D[new Vector2Int(col,row)]]=c;
    }
    
    /// <summary>
    /// Cells without an entry are ignored, so the 3D cursor stays on its last point while the edit
    /// cursor sits on a locked cell.
    /// </summary>
    public void SetCursorPos(int col, int row){
        Vector2Int vu = new Vector2Int(col,row);
        if(index3D.ContainsKey(vu)){
            sprt3d.cursorPointID = index3D[vu];
        }
    }
}
