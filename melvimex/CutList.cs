/*
 * Keeps the cut points as a sorted list of times read in pairs: slot 2k is the in-point and slot
 * 2k+1 the out-point of cut k. searchCutPoint finds the last point not after a time, and an even
 * result means the time is inside a play interval. insertCut and removeCut keep the pairing by
 * adding and removing points in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace melvimex
{
/**
    カットリストの管理クラス
*/
public class CutList: IDeepCopyable
{
	/// <value>カットのリスト</value>
	protected readonly System.Collections.Generic.List<long> privateCutList = new System.Collections.Generic.List<long>();

    /**
        初期化
    */
    /// <summary>コンストラクタ</summary>
    public CutList() {
        privateCutList.Clear();
    }

	/// <summary>オブジェクトのフルコピー</summary>
	public virtual object deepCopy() {
		CutList cl = new CutList();
		foreach(long l in privateCutList) {
			cl.privateCutList.Add(l);
		}
		return cl;
	}

    /// <summary>リストをクリア</summary>
	public void clear() {
		privateCutList.Clear();
	}

    /**
        インポイント・アウトポイントの数
    */
    public int countPoint { 
        get {
            return privateCutList.Count;
        }
    }

    /**
        ポイントの移動
    */
	public void moveInPoint(int index, long time) {
		// index<<1 is 2*index; index 1 writes slot 2. Nothing is re-sorted, so the caller must
		// keep the times in order.
		privateCutList[index<<1] = time;
	}
    /**
        ポイントの移動
    */
	public void moveOutPoint(int index, long time) {
		// index<<1|1 is 2*index+1; index 1 writes slot 3.
		privateCutList[index<<1|1] = time;
	}

    /**
        インポイントの時間
    */
    public long get_inPoint(int ind) {
        return privateCutList[ind<<1];
    }

    /**
        アウトポイントの時間
    */
    [IndexerName("outPoint")]
    public long this[int ind]{
        get {
            return privateCutList[ind<<1|1];
        }
    }

    /**
        再生区間かどうか
    */
    public bool isPlayPoint(int index){
        return index%2==0;
    }

    /**
        再生区間かどうか
    */
    public bool isPlayTime(long time){
        return searchCutPoint(time)%2==0;
    }

    /**
        一番最初のINポイント
    */
    public long firstIn { 
        get {
            return privateCutList.Count>0 ? privateCutList[0] : 0;
        }
    }

    /**
        一番最後のOUTポイント
    */
	public long LastOut { 
        get {
            return privateCutList.Count>0 ? privateCutList[privateCutList.Count-1] : 0;
        }
    }

	/**
		指定した時間が何番目のポイントの後にあるかをサーチ
	*/
	public int searchCutPoint(long time) {
		// Linear scan. With [10,20,30,40], time 25 returns 1 (odd, not played), time 15 returns 0
		// and time 50 returns 3. An empty list or a time before 10 returns -1, and -1%2 is -1, so
		// it counts as not played.
		int i=0;
		if(0<privateCutList.Count) {
			while(time>=privateCutList[i]) {
				i++;
				if(i>=privateCutList.Count)
					break;
			}
		}
		return i-1;
	}

    /**
        inTimeからoutTimeまでの区間にカットを入れます（inTime < outTimeであること）
        
        @param inTime INポイント
        @param outTime OUTポイント
        @param isPlay 再生区間にするならtrue
    */
    public void insertCut(long inTime,long outTime,bool isPlay){
        // Example on an empty list with insertCut(10,20,true): i1=-1, so 10 is inserted twice,
        // giving [10,10]; o1=1, so 20 is inserted at 2, giving [10,10,20]; RemoveRange(1,1) leaves
        // [10,20].
        if(inTime<outTime){
			int i1 = searchCutPoint(inTime);
            if(i1%2==0==!isPlay) {//区間の種類が異なるならインポイント追加
                ++i1;
				privateCutList.Insert(i1, inTime);
				privateCutList.Insert(i1, inTime);
            }
			int o1 = searchCutPoint(outTime);
			if(o1%2==0==!isPlay)//区間の種類が異なるならアウトポイント追加
				privateCutList.Insert(o1+1, outTime);
			// The points strictly between the new in and out boundaries are dropped. For [10,40]
			// with insertCut(20,30,false), the list becomes [10,20,20,30,40] and then
			// [10,20,30,40].
			privateCutList.RemoveRange(i1+1, o1-i1);
        }
    }
    /**
        カットを削除します
        
        @param index テーブルのインデックス
    */
    public void removeCut(int index){
        // Removes two neighbouring points; index must be even to remove one whole cut.
        privateCutList.RemoveRange(index, 2);
    }
}
}
