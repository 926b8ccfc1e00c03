fx_version 'cerulean'
game 'common'

server_script 'src/bin/Release/netstandard2.0/server.net.dll'
