#!/bin/bash
# README の起動例に使うサンプルデータを作る: 引数のフォルダ(プログラムのフォルダ、既定は bin/)に
# playeroption.xml (体験版コードもライセンスもない 5.0 形式: プレイヤー数の制限がかかる) と sample/ (お気に入り・グループ・実況履歴・2chログ) を置く。
set -e
BIN=$(cd "${1:-$(dirname "$0")/../bin}" && pwd)
D=$BIN/sample
mkdir -p "$D/favorites" "$D/groups" "$D/overlay" "$D/live" "$D/comments"
NOW=$(date +%s)
START=$(date -d '-1 hour' '+%Y/%m/%d %H:00:00')
END=$(date -d '+1 hour' '+%Y/%m/%d %H:00:00')
DAT_DATE=$(date -d '-1 hour' '+%Y/%m/%d(月) %H')

cat > "$BIN/playeroption.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<PlayerOption version="5.0">
  <AccountInfo><NicoNico email="${NICO_ACCOUNT:-user@example.com}" password="${NICO_PASSWORD:-secret}"/></AccountInfo>
  <CommentOption autoSave="True" autoDelete="False"><Download path="$D/comments"/><LoadComment mode="portal" interval="0" recentInterval="0"/></CommentOption>
  <OverlayOption use="True" overlayPath="$D/overlay" liveCommentPath="$D/live"/>
  <Environment><Favorite path="$D/favorites"/><Group path="$D/groups"/></Environment>
  <NGList><NGInfo target="comment" text="NGワード" regexp="False"/></NGList>
</PlayerOption>
X

printf '%s\n' "名無し<>sage<>${DAT_DATE}:05:00.00 ID:abcd1234<>実況開始<>サンプル実況スレ" \
  "名無し<><>${DAT_DATE}:10:00.00 ID:efgh5678<>NGワードを含む書き込み<>" \
  "名無し<><>${DAT_DATE}:20:30.00 ID:ijkl9012<>盛り上がってきた<>" > "$D/live/log1.dat"

history_body() {
cat <<X
  <dalvodex id="R1" name="サンプル実況" type="normal">
    <realive setdate="False" date="$START" isEndDate="False"/>
    <livemedia type="2ch" boardtype="sc"><live2ch regexp="False" threadname="サンプル実況スレ" boardname="サンプル板" boardurl="http://hayabusa.2ch.sc/sample/"/></livemedia>
  </dalvodex>
  <live start="$START" end="$END"/>
  <filelist filetype="dat"><file index="1" name="$D/live/log1.dat"/></filelist>
X
}
{ echo '<?xml version="1.0" encoding="utf-8" standalone="yes"?>'; echo '<history version="4.0" id="H1">'; history_body; echo '</history>'; } > "$D/overlay/h1.xml"
cat > "$D/overlay/dalvodex_history.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<historylist version="4.0"><category name="サンプル"><history id="H1" name="サンプル実況" filename="$D/overlay/h1.xml" type="normal"/></category></historylist>
X

fav() { # id name media comments
cat > "$D/favorites/$1.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<Bookmark version="6.1" id="$1" name="$2" registerDate="$NOW">
  $3
  <Option><CommentOption color="white" shadow="False"/></Option>
  <NGList/>
  <PenaltyOut used="True"/>
  <CommentList>$4</CommentList>
</Bookmark>
X
}
fav TCF0001 "実況サンプル" '<Media type="0" filename=""/>' "
    <Comment type=\"realive\" historyid=\"H1\" commentcount=\"1000\">
      <RealiveHistory id=\"R1\" name=\"サンプル実況\" type=\"normal\">
        <Realive setdate=\"False\" date=\"$START\" isEndDate=\"False\"/>
        <LiveMedia type=\"2ch\" boardtype=\"sc\"><Live2ch regexp=\"False\" threadname=\"サンプル実況スレ\" boardname=\"サンプル板\" boardurl=\"http://hayabusa.2ch.sc/sample/\"/></LiveMedia>
        <Live start=\"$START\" end=\"$END\"/>
        <FileList count=\"1\" filetype=\"dat\"><File index=\"1\" name=\"$D/live/log1.dat\"/></FileList>
      </RealiveHistory></Comment>"
fav TCF0002 "ニコニコサンプル" '<Media type="0" filename=""/>' '<Comment type="url" commenturl="http://www.nicovideo.jp/watch/sm9" commentcount="100"/>'
fav TCF0003 "DVDサンプル" '<Media type="1" dvddrive="D:"><Chapter name="第1話" url="http://www.nicovideo.jp/watch/sm9" target="yes"/><Chapter name="第2話" url="http://www.nicovideo.jp/watch/sm10" target="no"/></Media>' ''

cat > "$D/favorites/bookmark.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<BookmarkList version="6.0">
  <Bookmark id="TCF0001" name="実況サンプル" filename="$D/favorites\TCF0001.xml" registerDate="2024-01-02 03:04:05"/>
  <Folder name="フォルダ">
    <Bookmark id="TCF0002" name="ニコニコサンプル" filename="$D/favorites\TCF0002.xml" registerDate="2024-01-02 03:04:05"/>
  </Folder>
  <Bookmark id="TCF0003" name="DVDサンプル" filename="$D/favorites\TCF0003.xml" registerDate="2024-01-02 03:04:05"/>
</BookmarkList>
X
cat > "$D/groups/TCG0001.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<Group version="6.0" id="TCG0001" name="グループサンプル"><FavoriteList><Favorite id="TCF0001"/><Favorite id="TCF0002"/></FavoriteList></Group>
X
cat > "$D/groups/grouplist.xml" <<X
<?xml version="1.0" encoding="utf-8" standalone="yes"?>
<GroupList version="6.0"><Group id="TCG0001" name="グループサンプル" filename="$D/groups\TCG0001.xml"/></GroupList>
X
echo "sample data in $D"
